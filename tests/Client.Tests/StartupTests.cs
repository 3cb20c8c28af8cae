/*
 * Tests the start sequence. With nothing serving the auth port, the loading screen shows its
 * progress texts in order and ends in a message box whose confirm quits. With hot update off,
 * modules load from the main assembly at once and TinyUIManager is never created.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartupTests
{
    [Fact]
    public void StartBuildsScreensChecksAndEndsInExitBoxWhenServerRefuses()
    {
        using (Host host = new Host())
        {
            host.Start();
            Assert.True(host.RunUntil(() => host.Showing(StringTable.STR_9)));
            Assert.True(TinyUIManager.Instance.Startup);
            foreach (string screen in new[] { "S_LoadScene", "S_ReadTip", "S_MessageBox", "S_MessageBoxWithNoCancle" })
            {
                Assert.Contains(PlayerLoop.SceneObjects, go => go.Path() == "GameEntry/WeUIRoot/Center/" + screen);
            }
            string progress = "GameEntry/WeUIRoot/Center/S_LoadScene/LoadPanel/progress: ";
            int at = 0;
            foreach (string step in new[] { StringTable.STR_80, StringTable.STR_56, StringTable.STR_57, StringTable.STR_21 })
            {
                // Each search starts at the previous match, so the steps must appear in exactly
                // this order.
                at = host.Output.IndexOf(progress + step, at);
                Assert.True(at >= 0, step);
            }
            Assert.Contains("UIRoot manualHeight:540", host.Output);

            Program.Command("click confirmbtn");
            PlayerLoop.RunFrame();
            Assert.True(PlayerLoop.HasQuit);
            // Quitting puts the sleep timeout back to the system setting.
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        }
    }

    [Fact]
    public void WithoutHotUpdateModulesLoadFromMainAtOnce()
    {
        using (Host host = new Host())
        {
            host.Start(false);
            Assert.True(host.RunUntil(() => host.Has("HUDRoot", "GameEntry/WeUIRoot/HUDRoot")));
            Assert.True(host.Has("LogicApp"));
            Assert.True(host.Has("XWeUIRoot", "GameEntry/WeUIRoot"));
            Assert.Null(TinyUIManager.Instance);
            Assert.Contains("dll module load ok.", host.Output);
        }
    }
}
