// Stand-in for the Unity engine's platform services: Application, Screen, Input, Time, SystemInfo,
// Debug, PlayerPrefs and Resources, with the enums they use. The host sets what a device would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        WindowsPlayer,
        WindowsWebPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum ThreadPriority
    {
        Low,
        BelowNormal,
        Normal,
        High,
    }

    public enum KeyCode
    {
        None,
        Escape,
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Application
    {
        /// <summary>
        /// The setter lets the host play a device; in Unity this property is read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;

        public static bool isEditor
        {
            get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor; }
        }

        /// <summary>
        /// Always true in this stub, whatever the platform; in Unity it is false in the editor
        /// outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        public static string dataPath { get; set; }

        public static string persistentDataPath { get; set; }

        public static string temporaryCachePath { get; set; }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>Ends the player loop after this frame, once OnApplicationQuit has gone to every component.</summary>
        public static void Quit()
        {
            // This ends the loop on every platform, editor platforms included, unlike Unity, which
            // ignores Quit in the editor.
            PlayerLoop.RequestQuit();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static (int width, int height)? pending;

        /// <summary>As in the engine, the switch happens when the current frame is finished.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen argument is ignored in this stub; Unity applies it together with the
            // new size.
            pending = (width, height);
        }

        internal static void EndFrame()
        {
            if (pending.HasValue)
            {
                (width, height) = pending.Value;
                pending = null;
            }
        }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();

        /// <summary>The host holds a key down for the current frame.</summary>
        public static void Hold(KeyCode key)
        {
            held.Add(key);
        }

        /// <summary>True in the frame the key goes down: held now, not in the frame before.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !heldBefore.Contains(key);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
    }

    /// <summary>Read from this machine.</summary>
    public static class SystemInfo
    {
        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static string processorType
        {
            get
            {
                string line = File.Exists("/proc/cpuinfo") ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name")) : null;
                return line != null ? line.Substring(line.IndexOf(':') + 1).Trim() : RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        /// <summary>This machine has no graphics device.</summary>
        public static int graphicsMemorySize { get { return 0; } }

        public static string graphicsDeviceName { get { return "none"; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>Kept in PlayerPrefs.json under persistentDataPath, so values outlive a run.</summary>
    public static class PlayerPrefs
    {
        private static string s_file;
        private static Dictionary<string, string> s_values;

        private static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_file != file)
                {
                    s_file = file;
                    s_values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_file));
            File.WriteAllText(s_file, JsonSerializer.Serialize(s_values));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Each change is written to the file at once, unlike Unity, which writes preferences
            // to disk only on PlayerPrefs.Save or when the application quits.
            Save();
        }

        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public static class Resources
    {
        /// <summary>Nothing is held here to free.</summary>
        public static void UnloadUnusedAssets()
        {
        }
    }
}
