/*
 * Tests NGUI-based pieces against the fake engine. It covers MeshText's quads built from atlas
 * sprites, UIEffectQueue keeping a renderer's queue aligned with its widget's draw call, and
 * GameEntry's screen fitting on other resolutions. It also checks Android back-key handling with
 * and without a working SDK, and TinyUIManager's wait tip, loading screen and shutdown. Atlas and
 * Fill build a fake atlas and collect one MeshText fill, and the other tests start the client
 * through Host.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UITests
{
    private static UIAtlas Atlas(params string[] names)
    {
        UIAtlas atlas = new GameObject("atlas").AddComponent<UIAtlas>();
        atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored")) { mainTexture = new Texture2D(200, 100) };
        for (int i = 0; i < names.Length; i++)
        {
            // Sprite i sits at x = 20 × i on a 200 × 100 texture, 20 wide and 40 high, with
            // borders of 2 on the left and 4 at the bottom, which the UV numbers below derive
            // from.
            atlas.spriteList.Add(new UISpriteData { name = names[i], x = 20 * i, width = 20, height = 40, borderLeft = 2, borderBottom = 4 });
        }
        return atlas;
    }

    private static BetterList<Vector3> Fill(MeshText text, out BetterList<Vector2> uvs, out BetterList<Color32> cols)
    {
        BetterList<Vector3> verts = new BetterList<Vector3>();
        uvs = new BetterList<Vector2>();
        cols = new BetterList<Color32>();
        text.OnFill(verts, uvs, cols);
        return verts;
    }

    [Fact]
    public void MeshTextDrawsAQuadPerCharacterFromAtlasSprites()
    {
        PlayerLoop.Reset();
        MeshText text = new GameObject("text").AddComponent<MeshText>();
        text.uiAtlas = Atlas("d0", "d1");
        text.color = new Color(1, 0, 0, 1);
        text.Text = "10";
        BetterList<Vector2> uvs;
        BetterList<Color32> cols;
        BetterList<Vector3> verts = Fill(text, out uvs, out cols);

        Assert.Equal(8, verts.size);
        // "10" gives two quads 20 wide, placed side by side at −20..0 and 0..20.
        Assert.Equal(new[] { -20f, -20f, 0f, 0f, 0f, 0f, 20f, 20f }, Enumerable.Range(0, 8).Select(i => verts[i].x));
        Assert.Equal(new[] { 40f, 0f, 0f, 40f }, Enumerable.Range(0, 4).Select(i => verts[i].y));
        // The first quad uses sprite "d1": u = (20 + 2) / 200 = 0.11 on the left and 40 / 200 =
        // 0.2 on the right; v is 0.64 = (100 − 40 + 4) / 100 at one edge and 1 at the other.
        Assert.Equal((0.11f, 0.64f), (uvs[0].x, uvs[1].y), new ApproxComparer());
        Assert.Equal((0.2f, 1f), (uvs[2].x, uvs[3].y), new ApproxComparer());
        Assert.Equal(new Color32(255, 0, 0, 255), cols[7]);

        // With an empty TextType the sprite is looked up by the digit alone, so "1" is now sprite
        // 0 and u = (0 + 2) / 200 = 0.01.
        text.TextType = string.Empty;
        text.uiAtlas = Atlas("1", "0");
        Assert.Equal(8, Fill(text, out uvs, out cols).size);
        Assert.Equal(0.01f, uvs[0].x, 3);

        text.Text = "12";
        // There is no sprite for "2", and the whole fill comes out empty, not just that character.
        Assert.Equal(0, Fill(text, out uvs, out cols).size);

        Material other = new Material(Shader.Find("Unlit/Transparent Colored"));
        text.material = other;
        Assert.Same(other, text.material);
    }

    /// <summary>
    /// GetHashCode is constant on purpose, so only the 1e-5 tolerance in Equals decides whether two
    /// tuples match.
    /// </summary>
    private class ApproxComparer : System.Collections.Generic.IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b)
        {
            return Math.Abs(a.Item1 - b.Item1) < 1e-5 && Math.Abs(a.Item2 - b.Item2) < 1e-5;
        }

        public int GetHashCode((float, float) value)
        {
            return 0;
        }
    }

    [Fact]
    public void EffectQueueFollowsItsWidgetsDrawCall()
    {
        PlayerLoop.Reset();
        GameObject effect = new GameObject("effect");
        Renderer renderer = effect.AddComponent<Renderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Particles/Additive"));
        UIWidget widget = effect.AddComponent<UIWidget>();
        widget.drawCall = new GameObject("drawcall").AddComponent<UIDrawCall>();
        widget.drawCall.renderQueue = 3000;
        UIEffectQueue queue = effect.AddComponent<UIEffectQueue>();
        queue.rendererOffset = 5;

        PlayerLoop.RunFrame();
        Assert.Same(widget, queue.basewidget);
        // The queue becomes the draw call's queue plus the offset: 3000 + 5 = 3005.
        Assert.Equal(3005, renderer.sharedMaterial.renderQueue);

        queue.rendererOffset = -3000;
        PlayerLoop.RunFrame();
        // 3000 − 3000 = 0 leaves the earlier 3005 in place, whereas 0 + 1 = 1 is applied at the
        // end of the test, so a sum of 0 is not written.
        Assert.Equal(3005, renderer.sharedMaterial.renderQueue);

        queue.rendererOffset = 1;
        queue.runOnce = true;
        PlayerLoop.RunFrame();
        widget.drawCall.renderQueue = 4000;
        PlayerLoop.RunFrame();
        // With runOnce set, the first frame applies 3000 + 1 and disables the component, so the
        // later change to 4000 is ignored.
        Assert.Equal(3001, renderer.sharedMaterial.renderQueue);
        Assert.False(queue.enabled);

        widget.drawCall = null;
        queue.enabled = true;
        PlayerLoop.RunFrame();
        // Without a draw call nothing is applied and the component stays enabled. Once one
        // appears, its queue plus 1 is written, and runOnce disables it again.
        Assert.True(queue.enabled);
        widget.drawCall = new GameObject("later").AddComponent<UIDrawCall>();
        PlayerLoop.RunFrame();
        Assert.Equal(1, renderer.sharedMaterial.renderQueue);
        Assert.False(queue.enabled);
    }

    [Fact]
    public void GameEntryFitsScreensOnAFourByThreeScreen()
    {
        using (Host host = new Host())
        {
            Screen.width = 1024;
            Screen.height = 768;
            GameEntry entry = host.Start();
            Assert.True(host.RunUntil(() => TinyUIManager.Instance != null && TinyUIManager.Instance.Startup && host.Label("S_LoadScene/LoadPanel/progress") != null));
            // 1024 × 768 is 4:3, so the camera size is 4/3 and manualHeight becomes 720, where the
            // default 1920 × 1080 gives 540.
            Assert.Equal(4f / 3, entry.UICamera.orthographicSize, 4);
            Assert.Equal(720, GameEntry._UIRoot.manualHeight);

            UIWidget full = new GameObject("full").AddComponent<UIWidget>();
            entry.AdaptiveFullScreenUI(full);
            // The full-screen widget becomes 960 × 4/3 = 1280 by 720 × 4/3 = 960.
            Assert.Equal((1280, 960), (full.width, full.height));
            UIWidget small = new GameObject("small").AddComponent<UIWidget>();
            entry.AdaptiveBackgroundUI(small);
            Assert.True(small.width >= 960 && small.height >= 720);
            UIWidget big = new GameObject("big").AddComponent<UIWidget>();
            big.SetDimensions(2000, 2000);
            entry.AdaptiveBackgroundUI(big);
            // Backgrounds grow to at least 960 × 720, and a larger one keeps its size.
            Assert.Equal((2000, 2000), (big.width, big.height));

            Assert.True(entry.BlackCamera.enabled);
            entry.AdaptiveBlackScreenCamera(false);
            Assert.False(entry.BlackCamera.enabled);
            entry.AdaptiveBlackScreenCamera(true, 7);
            Assert.Equal((true, 7f), (entry.BlackCamera.enabled, entry.BlackCamera.depth));

            GameEntry.CameraScale = 1.5f;
            UITexture background = PlayerLoop.SceneObjects.Single(go => go.name == "loadscenebg").GetComponent<UITexture>();
            // Scaling the camera by 1.5 enlarges the loading background to 960 × 1.5 = 1440 by 720
            // × 1.5 = 1080.
            Assert.Equal((1440, 1080), (background.width, background.height));
        }
    }

    [Fact]
    public void GameEntryFitsTheResolutionItSwitchesToOnceSwitched()
    {
        using (Host host = new Host())
        {
            Screen.width = 1440;
            GameEntry entry = host.Start();
            // The type is set before any frame runs, so the start switches the screen to 1280 ×
            // 720 and fits to that.
            entry.AdaptiveType = 1;
            Assert.True(host.RunUntil(() => TinyUIManager.Instance != null && TinyUIManager.Instance.Startup));
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            Assert.Equal(1f, entry.UICamera.orthographicSize);
            UIWidget full = new GameObject("full").AddComponent<UIWidget>();
            entry.AdaptiveFullScreenUI(full);
            Assert.Equal((1280, 720), (full.width, full.height));
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OnAndroidTheKitStartsAndBackAsksBeforeQuitting(bool kitFails)
    {
        using (Host host = new Host(RuntimePlatform.Android))
        {
            // NextError makes the Java call fail, so initSDK is logged only when the kit works,
            // and the failure is written to the log file instead.
            AndroidJavaObject.NextError = kitFails ? new Exception("no kit") : null;
            host.Start();
            Assert.True(host.RunUntil(() => TinyUIManager.Instance != null && TinyUIManager.Instance.Startup));
            Assert.Equal(!kitFails, host.Output.Contains("[Java] com.unity3d.player.UnityPlayer.currentActivity.initSDK()"));

            Input.Hold(KeyCode.Escape);
            PlayerLoop.RunFrame();
            Assert.Equal(StringTable.STR_72, host.Label("S_MessageBox/panel/tipslab"));
            GameObject ok = PlayerLoop.SceneObjects.Single(go => go.Path().EndsWith("S_MessageBox/panel/confirmbtn"));
            // onClick is invoked directly on the confirm button, as a click would.
            ok.GetComponent<UIEventListener>().onClick(ok);
            PlayerLoop.RunFrame();
            Assert.True(PlayerLoop.HasQuit);
            // On Android, log lines go to the daily file; this is read after quitting.
            string log = File.ReadAllText(Path.Combine(host.Persistent, "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
            Assert.Equal(kitFails, log.Contains("InitAndoidSdk FAIL has exception"));
        }
    }

    [Fact]
    public void WaitTipTurnsUntilItsIntervalThenCallsBackOnceAndHideEndsTheScreens()
    {
        using (Host host = new Host())
        {
            // The config holds only the spid line and no auth URL.
            host.WriteConfig("newgame_spid=1001\n");
            host.Start();
            Assert.True(host.RunUntil(() => TinyUIManager.Instance != null && TinyUIManager.Instance.Startup));
            GameObject tip = PlayerLoop.SceneObjects.Single(go => go.name == "S_ReadTip");
            Transform image = tip.transform.FindChild("loadingimage");
            int calls = 0;

            TinyUIManager.Instance.ShowWaitTip(1.5f, () => calls++);
            Assert.True(tip.activeSelf);
            PlayerLoop.Run(null, 0.5);
            Assert.NotEqual(0f, image.localRotation.eulerAngles.z);
            // The callback runs once the 1.5 s interval has passed, and a further 1.5 s adds no
            // second call; the tip hides afterwards.
            Assert.True(host.RunUntil(() => calls > 0, 5));
            PlayerLoop.Run(null, 1.5);
            Assert.Equal(1, calls);
            Assert.False(tip.activeSelf);

            TinyUIManager.Instance.ShowWaitTip(1, () => calls++);
            // Hiding before the interval ends cancels the callback, so the count stays at 1.
            TinyUIManager.Instance.HideWaitTip();
            PlayerLoop.Run(null, 2.5);
            Assert.Equal(1, calls);
            Assert.False(tip.activeSelf);

            TLoadingUI loading = PlayerLoop.SceneObjects.Single(go => go.name == "S_LoadScene").GetComponent<TLoadingUI>();
            loading.Hide();
            loading.Show();
            loading.SetProgress(0.5f, "again");
            Assert.Equal("again", host.Label("S_LoadScene/LoadPanel/progress"));

            TinyUIManager manager = TinyUIManager.Instance;
            manager.Hide();
            PlayerLoop.RunFrame();
            // After Hide and one frame the manager is destroyed, so its Unity bool conversion is
            // false, and every S_ screen is gone.
            Assert.False(manager);
            Assert.DoesNotContain(PlayerLoop.SceneObjects, go => go.name.StartsWith("S_"));
        }
    }
}
