using System.IO;
using UnityEngine;
using Xunit;

public class PackageUpdateTests
{
    [Fact]
    public void NewerPackageIsOfferedDownloadedAndInstalledOnAndroid()
    {
        using (Host host = new Host(RuntimePlatform.Android))
        {
            host.Publish("1.0.13.0");
            host.Serve();
            host.Start();
            Assert.True(host.RunUntil(() => host.Showing(StringTable.STR_39)));

            Program.Command("click confirmbtn");
            Assert.True(host.RunUntil(() => host.Showing(StringTable.STR_17)));
            string apk = Path.Combine(host.Data, "1.0.13.0.apk");
            Assert.Equal(File.ReadAllBytes(host.Published + "APK/1.0.13.0.apk"), File.ReadAllBytes(apk));
            Assert.Contains("S_LoadScene/LoadPanel/progress: " + StringTable.STR_49, host.Output);
            Assert.False(Directory.Exists(Path.Combine(host.Data, "Script")));
            Assert.False(host.Has("LogicApp"));

            Program.Command("click confirmbtn");
            Assert.Contains("[Java] com.bralevan.tiantang.InstallApk.install(" + apk + ")", host.Output);
        }
    }

    [Fact]
    public void APackageMissingOnTheServerEndsInTheExitOnlyBox()
    {
        using (Host host = new Host(RuntimePlatform.Android))
        {
            host.Publish("1.0.13.0");
            // With the APK removed, the server cannot supply it, so the confirm leads to the error
            // box and no file is saved.
            File.Delete(host.Published + "APK/1.0.13.0.apk");
            host.Serve();
            host.Start();
            Assert.True(host.RunUntil(() => host.Showing(StringTable.STR_39)));

            Program.Command("click confirmbtn");
            Assert.True(host.RunUntil(() => host.Label("S_MessageBoxWithNoCancle/panel/tipslab") == StringTable.STR_82));
            Assert.False(File.Exists(Path.Combine(host.Data, "1.0.13.0.apk")));
        }
    }

    [Fact]
    public void CancellingThePackagePromptQuits()
    {
        using (Host host = new Host())
        {
            host.Publish("1.0.13.0");
            host.Serve();
            host.Start();
            Assert.True(host.RunUntil(() => host.Showing(StringTable.STR_39)));

            Program.Command("click cancelbtn");
            // Quitting takes effect on the next frame, which is why a frame is run before HasQuit
            // is checked.
            PlayerLoop.RunFrame();
            Assert.True(PlayerLoop.HasQuit);
            Assert.False(File.Exists(Path.Combine(host.Data, "1.0.13.0.apk")));
        }
    }
}
