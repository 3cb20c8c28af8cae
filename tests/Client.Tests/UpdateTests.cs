/*
 * Integration tests for the client's startup update. Each test publishes assets, serves them over
 * HTTP through a Host, starts the game and runs frames until a condition holds. It then checks the
 * data folder, player prefs, log output and UI labels. The cases cover a first download, a second
 * start with nothing new, several failure paths that end in the exit-only box, quitting
 * mid-download, the mobile-data prompt, and size-based skipping with stale-file deletion.
 * ModulesLoaded is the shared readiness condition, and SetChecksum edits the served version xml so
 * the list check can be made to pass or fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    /// <summary>
    /// Paths relative to the published folder that a first start must copy byte for byte into the
    /// data folder; the list file wwwResource.asset is checked alongside them.
    /// </summary>
    private static readonly string[] Downloads = { "Script/Script_0.asset", "Script/Script_1.asset", "Script/Script_2.asset", "Script/Script_3.asset", "Textures/Textures_2000.png" };

    /// <summary>
    /// Readiness condition: LogicApp must be present, and XWeUIRoot and HUDRoot must be found at
    /// the given paths under GameEntry. Several tests also assert its absence after a failed
    /// update.
    /// </summary>
    private static bool ModulesLoaded(Host host)
    {
        return host.Has("LogicApp") && host.Has("XWeUIRoot", "GameEntry/WeUIRoot") && host.Has("HUDRoot", "GameEntry/WeUIRoot/HUDRoot");
    }

    /// <summary>
    /// Rewrites the assetChecksum element of the served new_1001.xml in place, so it must be called
    /// after Publish and before Start.
    /// </summary>
    private static void SetChecksum(Host host, string md5)
    {
        string xml = host.ServerRoot + "/game/xml/new_1001.xml";
        File.WriteAllText(xml, Regex.Replace(File.ReadAllText(xml), "<assetChecksum>.*</assetChecksum>", "<assetChecksum>" + md5 + "</assetChecksum>"));
    }

    [Fact]
    public void FirstStartDownloadsTheListSavesVersionsAndLoadsModulesFromIt()
    {
        using (Host host = new Host())
        {
            host.Publish();
            host.Serve();
            host.Start();
            Assert.True(host.RunUntil(() => ModulesLoaded(host)));

            foreach (string file in Downloads.Concat(new[] { "wwwResource.asset" }))
            {
                // Compares byte for byte, so a truncated or partly written download fails here
                // even if the file exists.
                Assert.Equal(File.ReadAllBytes(host.Published + file), File.ReadAllBytes(Path.Combine(host.Data, file)));
            }
            // Lines are joined with CRLF, and only the prefix is checked because the checksum line
            // that follows depends on the published list.
            Assert.StartsWith("apkVersion:1.0.12.231\r\nassetVersion:0.0.0.1\r\nassetChecksum:", File.ReadAllText(Path.Combine(host.Data, "newVersion.txt")));
            // Module names are stored joined by semicolons, with trailing empty entries.
            Assert.Equal("UNet;Protocol;Main;LuaBing;;", PlayerPrefs.GetString("XX_MODULES_KEY"));
            Assert.Contains("S_LoadScene/LoadPanel/progress: " + StringTable.STR_60, host.Output);
            Assert.Contains("OnHotUpdate: Main", host.Output);
        }
    }

    [Fact]
    public void SecondStartDownloadsNothingAndLoadsBuiltInModulesFromThePersistentFolder()
    {
        using (Host host = new Host())
        {
            host.Publish();
            host.Serve();
            host.Start();
            Assert.True(host.RunUntil(() => ModulesLoaded(host)));
            // Reset is static and runs between the two starts. Output keeps growing, so its
            // current length marks where the second run's log begins.
            Host.Reset();
            int second = host.Output.Length;

            GameEntry entry = host.Start();
            Assert.True(host.RunUntil(() => ModulesLoaded(host)));
            string output = host.Output.Substring(second);
            // The version xml is still requested on the second start; the next assert shows that
            // no published asset is fetched afterwards.
            Assert.Contains("GET /game/xml/new_1001.xml 200", output);
            Assert.DoesNotContain("/game/publish/", output);
            Assert.False(UpdateManager.Instance.HaveUpdated);
            // The fifth module entry comes back null, matching the empty trailing entry saved on
            // the first start.
            Assert.Equal(new[] { "UNet", "Protocol", "Main", "LuaBing", null }, entry.DLLModules);
            Assert.Contains("OnHotUpdate: Main", output);
        }
    }

    [Theory]
    [InlineData("no-url", "Package configuration file error:field of U8_AUTH_URL is empty")]
    [InlineData("no-spid", "Package configuration file error:field of newgame_spidis empty")]
    [InlineData("502", "Resource server script failed to run")]
    [InlineData("404", "Error downloading resource file")]
    [InlineData("checksum", null)]
    public void UpdateFailureEndsInTheExitOnlyBox(string failure, string text)
    {
        using (Host host = new Host())
        {
            host.Publish();
            host.Serve();
            // Each case changes exactly one thing before Start: the config written lacks one of
            // its two keys, the server answers 502, one published file is missing, or the served
            // checksum is wrong.
            if (failure == "no-url")
            {
                host.WriteConfig("newgame_spid=1001\n");
            }
            else if (failure == "no-spid")
            {
                host.WriteConfig("U8_AUTH_URL=" + host.AuthUrl + "\n");
            }
            else if (failure == "502")
            {
                host.Server.Stop();
                // The original server is stopped first so the replacement can register a prefix on
                // the same port.
                host.Server = BadGateway(host.Port);
            }
            else if (failure == "404")
            {
                File.Delete(host.Published + "Textures/Textures_2000.png");
            }
            else
            {
                // A fixed value that differs from the MD5 of the published list.
                SetChecksum(host, "0123456789abcdef0123456789abcdef");
            }
            host.Start();

            // Both the failure status in the log and the tips label must match. For the checksum
            // case text is null, so the label must also compare equal to null.
            Assert.True(host.RunUntil(() => host.Output.Contains("EUpdateStatus.eUpdateFailure") && host.Label("S_MessageBoxWithNoCancle/panel/tipslab") == text));
            Assert.False(ModulesLoaded(host));
            if (failure == "404")
            {
                // The progress label is expected to show the URL of the missing file, built from
                // AuthUrl by replacing "auth" with the Android publish path of Textures_2000.png.
                Assert.Equal(host.AuthUrl.Replace("auth", "publish/Android/Textures/Textures_2000.png"), host.Label("S_LoadScene/LoadPanel/progress"));
            }
            if (failure == "checksum")
            {
                // No Script folder means the list was rejected before any asset was written.
                Assert.False(Directory.Exists(Path.Combine(host.Data, "Script")));
            }
            // The box offers only a confirm button, and one frame after clicking it the player has
            // quit.
            Program.Command("click confirmbtn");
            PlayerLoop.RunFrame();
            Assert.True(PlayerLoop.HasQuit);
        }
    }

    private static HttpListener BadGateway(int port)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // Every request gets an empty 502. The thread is a background thread so it cannot keep the
        // test process alive. GetContext throws HttpListenerException once the listener stops,
        // which ends the loop.
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.StatusCode = 502;
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                    return;
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    [Fact]
    public void QuittingDuringADownloadWaitsForItsThreadToStop()
    {
        using (Host host = new Host())
        {
            host.Publish();
            bool stalled = false;
            Action<HttpListenerContext> file = c =>
            {
                byte[] body = File.ReadAllBytes(host.ServerRoot + c.Request.Url.AbsolutePath);
                c.Response.ContentLength64 = body.Length;
                c.Response.OutputStream.Write(body, 0, body.Length);
            };
            // The first two handlers serve files from ServerRoot by request path. The third
            // declares two bytes but sends one, flushes, and waits 500 ms before the second, which
            // keeps a download in progress.
            host.Server = Host.Answer(host.Port, file, file, c =>
            {
                c.Response.ContentLength64 = 2;
                c.Response.OutputStream.Write(new byte[1], 0, 1);
                c.Response.OutputStream.Flush();
                stalled = true;
                Thread.Sleep(500);
                c.Response.OutputStream.Write(new byte[1], 0, 1);
            });
            host.Start();
            // The wait holds until the stalled response has started and HttpLoader reports work in
            // progress, so the quit below happens mid-download.
            Assert.True(host.RunUntil(() => stalled && HttpLoader.Instance.Working));

            Application.Quit();
            PlayerLoop.RunFrame();
            // One frame after Quit the loader must already report no work, so quitting has to stop
            // or wait for the download thread within that frame.
            Assert.False(HttpLoader.Instance.Working);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void OnMobileDataTheUpdateAsksFirst(bool confirm)
    {
        using (Host host = new Host())
        {
            host.Publish();
            host.Serve();
            // Set before Start so the update sees a carrier connection and shows the STR_79 prompt
            // before downloading.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            host.Start();
            Assert.True(host.RunUntil(() => host.Showing(StringTable.STR_79)));
            // No Script folder yet shows that nothing was downloaded before the user answered.
            Assert.False(Directory.Exists(Path.Combine(host.Data, "Script")));

            Program.Command(confirm ? "click confirmbtn" : "click cancelbtn");
            if (confirm)
            {
                Assert.True(host.RunUntil(() => ModulesLoaded(host)));
                Assert.True(File.Exists(Path.Combine(host.Data, "Script/Script_2.asset")));
            }
            else
            {
                PlayerLoop.RunFrame();
                Assert.True(PlayerLoop.HasQuit);
                Assert.False(Directory.Exists(Path.Combine(host.Data, "Script")));
            }
        }
    }

    [Fact]
    public void SharedFilesAreListedOnceStaleOnesDeletedAndOnlyWrongSizesDownloadedAgain()
    {
        using (Host host = new Host())
        {
            host.Publish();
            Directory.CreateDirectory(host.Published + "Shared");
            File.WriteAllText(host.Published + "Shared/common.asset", "shared bytes");
            MemoryStream list = new MemoryStream();
            // Builds the list by hand: two types, Script with four assets and Textures with one.
            // Script_0 and Script_1 each carry one DepHeader for "common" of size 12, the length
            // of "shared bytes".
            new FileHeader { name = "AssetList", typeCount = 2 }.Save(list);
            new TypeHeader { name = "Script", assetCount = 4 }.Save(list);
            for (int i = 0; i < 4; i++)
            {
                int size = (int)new FileInfo(host.Published + "Script/Script_" + i + ".asset").Length;
                new AssetHeader { name = ResourceServer.Modules[i], id = i, size = size, depCount = i < 2 ? 1 : 0 }.Save(list);
                if (i < 2)
                {
                    new DepHeader { id = "common", size = 12 }.Save(list);
                }
            }
            new TypeHeader { name = "Textures", assetCount = 1 }.Save(list);
            new AssetHeader { name = "Textures_2000", id = 2000, size = (int)new FileInfo(host.Published + "Textures/Textures_2000.png").Length }.Save(list);
            File.WriteAllBytes(host.Published + "wwwResource.asset", list.ToArray());
            // The served checksum is the MD5 of exactly these list bytes, so the list check
            // passes.
            SetChecksum(host, MobileUtil.GenMD5(list.ToArray()));
            host.Serve();

            // Seeds the data folder with a stale shared file, a wrong-sized texture, and a
            // zero-filled Script_3 of the correct length.
            Directory.CreateDirectory(Path.Combine(host.Data, "Shared"));
            Directory.CreateDirectory(Path.Combine(host.Data, "Script"));
            Directory.CreateDirectory(Path.Combine(host.Data, "Textures"));
            File.WriteAllText(Path.Combine(host.Data, "Shared/old.asset"), "stale");
            File.WriteAllText(Path.Combine(host.Data, "Textures/Textures_2000.png"), "wrong size");
            byte[] sameSize = new byte[new FileInfo(host.Published + "Script/Script_3.asset").Length];
            File.WriteAllBytes(Path.Combine(host.Data, "Script/Script_3.asset"), sameSize);
            host.Start();

            Assert.True(host.RunUntil(() => host.Output.Contains("EUpdateStatus.eUpdateFinish")));
            // Worked count: Script_0, Script_1 and Script_2 are missing (3), the texture has the
            // wrong size (1), and common is counted once despite two references (1), for 5.
            // Script_3 is skipped because its size already matches.
            Assert.Contains("need update file count:5", host.Output);
            Assert.Equal("shared bytes", File.ReadAllText(Path.Combine(host.Data, "Shared/common.asset")));
            Assert.False(File.Exists(Path.Combine(host.Data, "Shared/old.asset")));
            Assert.Equal(File.ReadAllBytes(host.Published + "Textures/Textures_2000.png"), File.ReadAllBytes(Path.Combine(host.Data, "Textures/Textures_2000.png")));
            // Script_3 keeps its zero bytes, so only sizes are compared, not contents.
            Assert.Equal(sameSize, File.ReadAllBytes(Path.Combine(host.Data, "Script/Script_3.asset")));
        }
    }
}
