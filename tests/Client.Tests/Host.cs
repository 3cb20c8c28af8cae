/*
 * Sets up one complete start of the client for a test. The constructor copies StreamingAssets into
 * a fresh temp folder and writes a developer config whose auth URL points at a loopback port
 * chosen when the object is built. It then clears client statics through Reset, points the faked
 * Application platform and paths at that folder, and redirects Console into a buffer that Output
 * reads. Tests publish assets with Publish, serve them with Serve, launch with Start and advance
 * frames with RunUntil, then inspect scene labels and components. Dispose stops any server, resets
 * statics again, restores the console and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One start of the client in this process: fresh singletons, its own Assets copy (with a config
/// that points at a free port on this machine), persistent folder and captured console.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Publish passes true as the last ResourceServer argument only when the requested APK version
    /// differs from this one.
    /// </summary>
    public const string ShippedApk = "1.0.12.231";
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "client-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The field initializer runs before the constructor body, so AuthUrl already carries this port
    /// when the config is written.
    /// </summary>
    public readonly int Port = FreePort();
    public string Persistent;
    public HttpListener Server;
    private readonly StringWriter _output = new StringWriter();
    /// <summary>
    /// Read once at construction, before the constructor's SetOut, so Dispose puts back the writer
    /// that was in place before this Host.
    /// </summary>
    private readonly TextWriter _console = Console.Out;

    public Host(RuntimePlatform platform = RuntimePlatform.WindowsEditor, string persistent = null)
    {
        // A caller-supplied folder outside Dir survives Dispose, because only Dir is deleted.
        Persistent = persistent ?? Path.Combine(Dir, "persistent");
        CopyDir(Path.Combine(Program.FindAssets(), "StreamingAssets"), Path.Combine(Dir, "Assets", "StreamingAssets"));
        // Written after the copy, so any copied developer_config.properties is replaced.
        WriteConfig("U8_AUTH_URL=" + AuthUrl + "\nnewgame_spid=1001\n");
        Reset();
        Application.platform = platform;
        Application.dataPath = Path.Combine(Dir, "Assets");
        Application.persistentDataPath = Persistent;
        Application.temporaryCachePath = Path.Combine(Dir, "cache");
        // Synchronized serializes writes, because loader and log threads can write to the console
        // while a test reads Output.
        Console.SetOut(TextWriter.Synchronized(_output));
    }

    public string AuthUrl { get { return "http://127.0.0.1:" + Port + "/game/auth"; } }

    public string ServerRoot { get { return Path.Combine(Dir, "server"); } }

    /// <summary>The published asset folder for the client's platform.</summary>
    public string Published { get { return ServerRoot + "/game/publish/Android/"; } }

    public string Output { get { return _output.ToString(); } }

    public string Data { get { return Path.Combine(Persistent, "Data"); } }

    public void WriteConfig(string text)
    {
        File.WriteAllText(Path.Combine(Dir, "Assets", "StreamingAssets", "developer_config.properties"), text);
    }

    public byte[] Publish(string apkVersion = ShippedApk, string assetVersion = "0.0.0.1")
    {
        return ResourceServer.Publish(ServerRoot, AuthUrl, "1001", apkVersion, assetVersion, apkVersion != ShippedApk);
    }

    public void Serve()
    {
        Server = ResourceServer.Serve(ServerRoot, Port);
    }

    public GameEntry Start(bool hotUpdate = true)
    {
        return Program.BuildScene(hotUpdate);
    }

    public bool RunUntil(Func<bool> condition, double seconds = 30)
    {
        PlayerLoop.Run(condition, seconds);
        return condition();
    }

    /// <summary>The text of the active label whose object path ends so, or null.</summary>
    public string Label(string path)
    {
        // EndsWith is a plain suffix test, so a short path matches any active object ending that
        // way; the last such object that has a UILabel wins.
        UILabel label = PlayerLoop.SceneObjects.Where(go => go.activeInHierarchy && go.Path().EndsWith(path))
            .Select(go => go.GetComponent<UILabel>()).LastOrDefault(l => l != null);
        return label == null ? null : label.text;
    }

    public bool Showing(string text)
    {
        // Two message box variants exist, with and without a cancel button, and a prompt counts as
        // shown if either one holds the text.
        return Label("S_MessageBoxWithNoCancle/panel/tipslab") == text || Label("S_MessageBox/panel/tipslab") == text;
    }

    /// <summary>Whether the object at that path holds a component of that type name (module types load anew).</summary>
    public bool Has(string typeName, string path = "GameEntry")
    {
        // Including inactive children and then filtering on c.gameObject == g keeps only
        // components attached to the object itself.
        return PlayerLoop.SceneObjects.Any(g => g.Path() == path
            && g.GetComponentsInChildren<Component>(true).Any(c => c.gameObject == g && c.GetType().Name == typeName));
    }

    /// <summary>Ends the start and clears every singleton and static the client keeps.</summary>
    public static void Reset()
    {
        // The running log is closed before its private flags below are cleared, so the next start
        // can open a new one.
        Log.Close();
        PlayerLoop.Reset();
        SetStatic(typeof(Log), "_hasStop", false);
        SetStatic(typeof(Log), "_init", false);
        SetStatic(typeof(Log), "m_isWritingFile", false);
        SetStatic(typeof(UpdateManager), "s_instance", null);
        SetStatic(typeof(HttpLoader), "s_instance", null);
        SetStatic(typeof(TinyUIManager), "_instance", null);
        SetStatic(typeof(USingleton<GameEntry>), "s_instance", null);
        SetStatic(typeof(MobileUtil), "_streamingassets", null);
        MobileUtil.DataPath = string.Empty;
        GameEntry.tinyUI = null;
        GameEntry._UIRoot = null;
        GameEntry.CameraScale = 1;
        AndroidJavaObject.NextError = null;
        // These are the default screen and network values; tests that need other values set them
        // after constructing Host.
        Screen.width = 1920;
        Screen.height = 1080;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.targetFrameRate = -1;
    }

    public static void SetStatic(Type type, string field, object value)
    {
        // GetField returns null for a name that does not exist, so a renamed client field surfaces
        // here as a NullReferenceException.
        type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
    }

    /// <summary>Answers the requests on 127.0.0.1:port in turn, one handler each.</summary>
    public static HttpListener Answer(int port, params Action<HttpListenerContext>[] handlers)
    {
        // Each handler serves exactly one request, in order, and the thread ends after the last
        // one. Any exception is swallowed, including the one GetContext throws when the listener
        // is stopped and the one Close throws after a handler has aborted its response. The
        // listener stays open until the caller stops it.
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            foreach (Action<HttpListenerContext> handler in handlers)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    handler(context);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    public static int FreePort()
    {
        // Binding port 0 makes the system assign a free port, which is read back and then released
        // for the client to use.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void CopyDir(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // GetRelativePath keeps the subfolder layout. File.Copy does not overwrite here, which
            // is fine because the target folder is new.
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    public void Dispose()
    {
        if (Server != null)
        {
            Server.Stop();
        }
        Reset();
        Console.SetOut(_console);
        // An IOException while deleting is ignored and leaves the temp folder behind.
        try
        {
            Directory.Delete(Dir, true);
        }
        catch (IOException)
        {
        }
    }
}
