// Stand-in for the publisher's resource server, which can't be had here. It publishes the four
// module assemblies as Script/Script_0..3.asset, the files of its content folder, the asset list
// wwwResource.asset (written with the client's own headers) and the version XML, then serves that
// folder over HTTP on 127.0.0.1 only, on the port that the shipped developer_config.properties names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

public static class ResourceServer
{
    /// <summary>GameEntry's built-in module names, in their slot order.</summary>
    public static readonly string[] Modules = { "UNet", "Protocol", "Main", "LuaBing" };

    /// <summary>
    /// Publishes under root the way the client asks for it: the XML at &lt;auth folder&gt;xml/new_&lt;spid&gt;.xml,
    /// the assets under &lt;auth folder&gt;publish/Android/. Returns the asset list's bytes.
    /// </summary>
    public static byte[] Publish(string root, string authUrl, string spid, string apkVersion, string assetVersion, bool withApk)
    {
        Uri auth = new Uri(authUrl);
        string folder = auth.AbsolutePath.Substring(0, auth.AbsolutePath.LastIndexOf('/') + 1);
        string assetRoot = "http://127.0.0.1:" + auth.Port + folder + "publish/";
        string platformDir = root + folder + "publish/Android/";
        string baseDir = AppContext.BaseDirectory;

        List<KeyValuePair<string, List<AssetHeader>>> types = new List<KeyValuePair<string, List<AssetHeader>>>();
        List<AssetHeader> scripts = new List<AssetHeader>();
        for (int i = 0; i < Modules.Length; i++)
        {
            scripts.Add(Copy(Path.Combine(baseDir, Modules[i] + ".dll"), platformDir + "Script/Script_" + i + ".asset", Modules[i], i));
        }
        types.Add(new KeyValuePair<string, List<AssetHeader>>("Script", scripts));
        foreach (string typeDir in Directory.GetDirectories(Path.Combine(baseDir, "content")).OrderBy(d => d))
        {
            string type = Path.GetFileName(typeDir);
            List<AssetHeader> assets = new List<AssetHeader>();
            foreach (string file in Directory.GetFiles(typeDir).OrderBy(f => f))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                int id = int.Parse(name.Substring(name.LastIndexOf('_') + 1));
                assets.Add(Copy(file, platformDir + type + "/" + Path.GetFileName(file), name, id));
            }
            types.Add(new KeyValuePair<string, List<AssetHeader>>(type, assets));
        }

        MemoryStream list = new MemoryStream();
        FileHeader header = new FileHeader { name = "AssetList", typeCount = types.Count };
        header.Save(list);
        foreach (KeyValuePair<string, List<AssetHeader>> type in types)
        {
            TypeHeader typeHeader = new TypeHeader { name = type.Key, size = type.Value.Sum(a => a.size), assetCount = type.Value.Count };
            typeHeader.Save(list);
            foreach (AssetHeader asset in type.Value)
            {
                asset.Save(list);
            }
        }
        byte[] listBytes = list.ToArray();
        File.WriteAllBytes(platformDir + "wwwResource.asset", listBytes);

        if (withApk)
        {
            Directory.CreateDirectory(platformDir + "APK");
            File.WriteAllText(platformDir + "APK/" + apkVersion + ".apk", "placeholder package " + apkVersion);
        }

        Directory.CreateDirectory(root + folder + "xml");
        File.WriteAllText(root + folder + "xml/new_" + spid + ".xml",
            "<root><item><AssetRoot>" + assetRoot + "</AssetRoot><apkVersion>" + apkVersion + "</apkVersion><assetVersion>"
            + assetVersion + "</assetVersion><assetChecksum>" + MobileUtil.GenMD5(listBytes) + "</assetChecksum></item></root>");
        return listBytes;
    }

    private static AssetHeader Copy(string from, string to, string name, int id)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(from, to, true);
        int size = (int)new FileInfo(to).Length;
        return new AssetHeader { name = name, id = id, size = size, totalSize = size };
    }

    /// <summary>
    /// Serves the files under root on 127.0.0.1:port until the listener is stopped; 404 for anything
    /// else. A rate above 0 sends at most that many bytes a second, as a remote server would.
    /// </summary>
    public static HttpListener Serve(string root, int port, int bytesPerSecond = 0)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Thread thread = new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string file = root + Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                bool found = File.Exists(file) && !context.Request.Url.AbsolutePath.Contains("..");
                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, found ? 200 : 404);
                context.Response.StatusCode = found ? 200 : 404;
                byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
                context.Response.ContentLength64 = body.Length;
                int chunk = bytesPerSecond > 0 ? Math.Max(1, bytesPerSecond / 10) : Math.Max(1, body.Length);
                for (int sent = 0; sent < body.Length; sent += chunk)
                {
                    context.Response.OutputStream.Write(body, sent, Math.Min(chunk, body.Length - sent));
                    if (bytesPerSecond > 0)
                    {
                        Thread.Sleep(100);
                    }
                }
                context.Response.Close();
            }
        });
        thread.IsBackground = true;
        thread.Start();
        return listener;
    }

    public static int Main(string[] args)
    {
        string streaming = FindStreamingAssets();
        Dictionary<string, string> config = File.ReadAllLines(Path.Combine(streaming, "developer_config.properties"))
            .Select(l => l.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        string shippedApk = File.ReadAllLines(Path.Combine(streaming, "newVersion.txt"))[0].Split(':')[1];
        string apkVersion = shippedApk;
        string assetVersion = "0.0.0.1";
        string root = Path.Combine(Path.GetTempPath(), "resource-server");
        int rate = 8192;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--apkVersion": apkVersion = args[++i]; break;
                case "--assetVersion": assetVersion = args[++i]; break;
                case "--root": root = Path.GetFullPath(args[++i]); break;
                case "--rate": rate = int.Parse(args[++i]); break;
                default:
                    Console.Error.WriteLine("usage: [--apkVersion X.X.X.X] [--assetVersion X.X.X.X] [--root DIR] [--rate BYTES_PER_SECOND]");
                    return 2;
            }
        }
        if (Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }
        string authUrl = config["U8_AUTH_URL"];
        Publish(root, authUrl, config["newgame_spid"], apkVersion, assetVersion, apkVersion != shippedApk);
        int port = new Uri(authUrl).Port;
        Serve(root, port, rate);
        Console.WriteLine("Resource server on http://127.0.0.1:{0}/ (apkVersion {1}, assetVersion {2}), files in {3}; Ctrl+C stops it.",
            port, apkVersion, assetVersion, root);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    private static string FindStreamingAssets()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string streaming = Path.Combine(dir.FullName, "Assets", "StreamingAssets");
                if (Directory.Exists(streaming))
                {
                    return streaming;
                }
            }
        }
        throw new DirectoryNotFoundException("Assets/StreamingAssets");
    }
}
