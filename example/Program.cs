// The host's part: what the engine does when it plays the start scene. It sets the device's paths,
// platform and screen, builds the scene that holds GameEntry and runs the player loop, passing the
// user's input from standard input: "click <name>" clicks the active button of that name, "key
// <KeyCode>" holds that key for a frame.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // The default folder sits under the system temp folder and is reused from run to run, so
        // saved state, including PlayerPrefs.json, carries over unless --fresh is given.
        string persistent = Path.Combine(Path.GetTempPath(), "client-persistent");
        bool hotUpdate = true;
        bool fresh = false;
        double timeLimit = double.PositiveInfinity;
        // An option that takes a value reads it by advancing i, so "--screen 800x600" uses two
        // slots. Any other word prints the usage and ends with exit code 2 before anything is set
        // up.
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--persistent": persistent = Path.GetFullPath(args[++i]); break;
                case "--fresh": fresh = true; break;
                // The value must be a RuntimePlatform member name, such as Android or
                // WindowsEditor.
                case "--platform": Application.platform = Enum.Parse<RuntimePlatform>(args[++i]); break;
                case "--screen":
                    // "1280x720" splits into "1280" and "720", giving width 1280 and height 720.
                    string[] size = args[++i].Split('x');
                    Screen.width = int.Parse(size[0]);
                    Screen.height = int.Parse(size[1]);
                    break;
                case "--hotupdate": hotUpdate = bool.Parse(args[++i]); break;
                case "--mobile-data": Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork; break;
                case "--time-limit": timeLimit = double.Parse(args[++i]); break;
                default:
                    Console.Error.WriteLine("usage: [--persistent DIR] [--fresh] [--platform WindowsEditor|Android|...] [--screen WxH] [--hotupdate true|false] [--mobile-data] [--time-limit SECONDS]");
                    return 2;
            }
        }

        // The whole folder is deleted before any code reads it, so the run starts with no saved
        // files and no PlayerPrefs.
        if (fresh && Directory.Exists(persistent))
        {
            Directory.Delete(persistent, true);
        }
        // FindAssets throws DirectoryNotFoundException when no folder above the working folder or
        // the program holds Assets/StreamingAssets.
        Application.dataPath = FindAssets();
        Application.persistentDataPath = persistent;
        Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "client-cache");
        Console.WriteLine("persistentDataPath: {0}", persistent);

        BuildScene(hotUpdate);

        ConcurrentQueue<string> input = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so lines are read on their own thread and the frame loop never
        // waits for input. The reader thread enqueues while the main thread dequeues, which is why
        // a concurrent queue is used.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Enqueue(line.Trim());
            }
        });
        // A background thread does not keep the process alive, so Main can return while the reader
        // still waits on standard input.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        // The loop stops when the time limit has passed or RunFrame returns false. Queued commands
        // are applied between frames, so whatever they change is seen by the next frame.
        while (clock.Elapsed.TotalSeconds < timeLimit && PlayerLoop.RunFrame())
        {
            string line;
            while (input.TryDequeue(out line))
            {
                Command(line);
            }
        }
        // When the time limit ended the loop, no quit has been asked for yet. Quit and then one
        // more frame lets every component get OnApplicationQuit before the program exits.
        if (!PlayerLoop.HasQuit)
        {
            Application.Quit();
            PlayerLoop.RunFrame();
        }
        Console.WriteLine("application quit");
        return 0;
    }

    /// <summary>The start scene: GameEntry with its UI camera and UI root, GameEntry added last.</summary>
    public static GameEntry BuildScene(bool hotUpdate)
    {
        GameObject root = new GameObject("GameEntry");
        GameObject camera = new GameObject("Camera_2DUI");
        camera.transform.parent = root.transform;
        camera.AddComponent<Camera>().orthographicSize = 1;
        GameObject uiRoot = new GameObject("WeUIRoot");
        uiRoot.transform.parent = root.transform;
        uiRoot.AddComponent<UIRoot>();
        new GameObject("Center").transform.parent = uiRoot.transform;
        new GameObject("HUDRoot").transform.parent = uiRoot.transform;
        GameEntry entry = root.AddComponent<GameEntry>();
        entry.HotUpdate = hotUpdate;
        return entry;
    }

    public static void Command(string line)
    {
        // Splitting into at most two parts keeps the rest of the line as one word, so "click Start
        // Game" looks for an object named "Start Game".
        string[] words = line.Split(' ', 2);
        if (words.Length == 2 && words[0] == "click")
        {
            // Inactive objects and objects without a UIEventListener are skipped. When several
            // objects match, the last one in SceneObjects order is clicked.
            GameObject button = PlayerLoop.SceneObjects.LastOrDefault(go => go.name == words[1] && go.activeInHierarchy && go.GetComponent<UIEventListener>() != null);
            if (button == null)
            {
                Console.WriteLine("no active button {0}", words[1]);
            }
            else if (button.GetComponent<UIEventListener>().onClick != null)
            {
                // The handler gets the button's own GameObject. A listener with no onClick set
                // does nothing and prints nothing.
                button.GetComponent<UIEventListener>().onClick(button);
            }
        }
        else if (words.Length == 2 && words[0] == "key")
        {
            // The word must be a KeyCode member name, such as Escape.
            Input.Hold(Enum.Parse<KeyCode>(words[1]));
        }
        else if (line.Length > 0)
        {
            // Lines were trimmed when they were read, so blank lines end up here empty and are
            // skipped without a message.
            Console.WriteLine("unknown input: {0}", line);
        }
    }

    /// <summary>The repo's Assets folder, found above the working folder or the program.</summary>
    public static string FindAssets()
    {
        // The working folder is searched first, then the program's folder. Each search walks up
        // through the parent folders to the root, and the first folder that holds
        // Assets/StreamingAssets wins.
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "StreamingAssets")))
                {
                    return Path.Combine(dir.FullName, "Assets");
                }
            }
        }
        throw new DirectoryNotFoundException("Assets/StreamingAssets");
    }
}
