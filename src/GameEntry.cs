/*
 * Starts the game from a singleton MonoBehaviour. Start logs startup, sets the frame rate and
 * background behaviour, finds the UI camera and UIRoot among its children and fits them to the
 * screen. It then initialises the platform SDK and either loads the DLL modules at once or starts
 * the update check. The update check reports each stage to OnUpdateStateCallback, which drives the
 * loading UI and loads the modules once the stage reaches eUpdateFinish. Update, OnDestroy and
 * OnApplicationQuit call the matching public hook whenever that hook is set.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Runtime;
using System.Text;

public class GameEntry : USingleton<GameEntry>
{
    /// <summary>
    /// Size of DLLModules. The finish handler fills the first four slots when no update was applied
    /// and leaves the fifth as it was.
    /// </summary>
    const int MAX_MODULE_COUNT = 5;

    /// <summary>
    /// Signature shared by the parameterless lifecycle hooks below.
    /// </summary>
    public delegate void LifeCircleCallback();

    #region CallBack
  [HideInInspector]
    public LifeCircleCallback onUpdate;
  [HideInInspector]
    public LifeCircleCallback onGUI;
  [HideInInspector]
    public LifeCircleCallback onDestroy;
  [HideInInspector]
    public LifeCircleCallback onApplicationQuit;
    #endregion

    /// <summary>
    /// When false, Start skips the update check and loads DLLModules straight away. This flag also
    /// gates the Android Escape prompt and the quit-time wait for download threads.
    /// </summary>
    public bool HotUpdate = true;
    /// <summary>
    /// When true, Start clears every PlayerPrefs entry, after the SDK is initialised and before
    /// modules load or the update check begins.
    /// </summary>
    public bool DeletePrefs = false;
    /// <summary>
    /// Copied into Application.targetFrameRate once in Start, so later changes here have no effect.
    /// </summary>
    public int FrameRate = 50;
    public int CheckSum = 0;

  [HideInInspector]
    public string CurrAssetVersion = "0.0.0.0";
    public string GameVersion = "1.0.12.231";
    public string GameName = "神域天堂";

  [HideInInspector]
    public Camera BlackCamera = null;
  [HideInInspector]
    public Camera UICamera = null;
  [HideInInspector]
    public Transform UIRootTF = null;

    /// <summary>
    /// Size the SetResolution coroutine restores the screen to; with _fillScreen it also sets the
    /// height from this width.
    /// </summary>
    public static Resolution OriginalRes;

    /// <summary>
    /// PlayerPrefs key under which the finish handler saves DLLModules, joined by semicolons, after
    /// an update.
    /// </summary>
    static readonly string ModulesKey = "XX_MODULES_KEY";
    /// <summary>
    /// Names passed to ModuleLoader.Load. They come from the inspector, or are overwritten by the
    /// finish handler when no update was applied.
    /// </summary>
    public string[] DLLModules = new string[MAX_MODULE_COUNT];       // module name for MODULE_LIST

    /// <summary>
    /// Equal to half of the 540-pixel design height.
    /// </summary>
    public static readonly float StandardorthographicSize = 270;
    /// <summary>
    /// Static initialisers run in textual order, so StandardSize comes first and this rate is
    /// 960/540.
    /// </summary>
    public static Vector2 StandardSize = new Vector2(960f,540f);
    public static float StandardRate = StandardSize.x / StandardSize.y;
    public static readonly int DesignWidth = 960;
    public static readonly int DesignHeight = 540;
    public static readonly int CustomWidth = 1280;
    public static readonly int CustomHeight = 720;

    public static TinyUIManager tinyUI = null;

    public int AdaptiveType = 0;
    /// <summary>
    /// Factor by which AdaptiveUICamera enlarged the UI camera. It stays 1 on screens at least as
    /// wide as 16:9.
    /// </summary>
    static float _cameraScale = 1;
    public static float CameraScale
    {
        set 
        {
            _cameraScale = value;

            // A value of 1 never triggers a re-adapt. AdaptiveUICamera sets this before Start
            // creates tinyUI, so that first assignment only stores the value.
            if (_cameraScale != 1 && tinyUI != null)
            {
                tinyUI.AdaptiveUI();
            }
        }
        get
        {
            return _cameraScale;
        }
    }

    /// <summary>
    /// UI-space screen size set by CalculateScreenWidthHeight. Both stay 0 until Start calls it,
    /// and the background and full-screen fits read them.
    /// </summary>
    static int _realScreenWidth = 0;
    static int _realScreenHeight = 0;

    /// <summary>
    /// Read at each use, so they follow a later Screen.SetResolution.
    /// </summary>
    static float _widthScale { get { return Convert.ToSingle(Screen.width) / DesignWidth; } }
    static float _heightScale { get { return Convert.ToSingle(Screen.height) / DesignHeight; } }

    /// <summary>
    /// Runs as a coroutine so the AdaptiveType branch can wait one frame for a resolution change
    /// before fitting the camera.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        Log.Write(LogLevel.INFO, "Startup {0}: V{1}", GameName, GameVersion);

        MobileUtil.NeverSleep(true);
        Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Low;
        Application.runInBackground = true;
        Application.targetFrameRate = FrameRate;

        Log.Write(LogLevel.INFO, MobileUtil.MobileInfo());

        UICamera = gameObject.transform.FindChild("Camera_2DUI").gameObject.GetComponent<Camera>();
        if (!UICamera)
        {
            throw new Exception("No UICamera"); 
        }
        UIRootTF = this.transform.FindChild("WeUIRoot");
        _UIRoot = UIRootTF.GetComponent<UIRoot>();
        if (_UIRoot == null)
        {
            throw new Exception("No UIRoot"); 
        }
        // AdaptiveType 0 fits the camera to the current screen and adds a black camera. Any other
        // value may switch resolution first and never creates the black camera.
        if (AdaptiveType == 0)
        {
            AdaptiveUICamera(true);
        }
        else
        {
            // A 1080-pixel-high screen narrower than 1920 is dropped to 1280x720 windowed before
            // the camera is fitted, which waits for the switch at the next frame.
            if (Screen.height == 1080 && Screen.width < 1920)
            {
                Log.Write(LogLevel.INFO, "SetResolution {0}:{1} from {2}:{3}", CustomWidth, CustomHeight, Screen.width, Screen.height);
                Screen.SetResolution(CustomWidth, CustomHeight, false);
                yield return null;
            }
            AdaptiveUICamera(false);
        }

        // Must follow the camera fit and any resolution switch, because both steps read
        // Screen.width and Screen.height as they are now.
        CalculateScreenWidthHeight();
        AdaptiveManualHeight();

        if (Application.platform == RuntimePlatform.Android)
        {
            Log.Write(LogLevel.INFO, "InitAndoidSdk");
            InitAndoidSdk();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            InitIosSdk();
        }

        if (DeletePrefs)
        {
            Log.Write(LogLevel.INFO, "-----PlayerPrefs.DeleteAll");
            PlayerPrefs.DeleteAll();
        }

        // Without hot update, the inspector's module list loads at once. Otherwise loading waits
        // until OnUpdateStateCallback reaches eUpdateFinish.
        if (!HotUpdate)
        {
            ModuleLoader loader = gameObject.AddComponent<ModuleLoader>();
            if (loader != null)
            {
                loader.Load(DLLModules, 1);
            }
        }
        else
        {
            // tinyUI is created before the update coroutine starts, because the callback and the
            // Escape prompt call into it.
            tinyUI = gameObject.AddComponent<TinyUIManager>();
            if (tinyUI != null)
            {
                tinyUI.Init();
                StartCoroutine(UpdateManager.Instance.CheckUpdate(gameObject, OnUpdateStateCallback));
            }
        }
    }

    /// <summary>
    /// With _fillScreen the height becomes 0.625 times the width, so a 1280-wide screen is set to
    /// 1280x800. Otherwise it restores the original size, waits a frame for the switch and adds a
    /// black camera when the returned camera scale is not 1.
    /// </summary>
    System.Collections.IEnumerator SetResolution(bool _fillScreen = false)
    {
        if (null != BlackCamera)
        {
            // Any earlier black camera is destroyed first, so repeated calls do not stack them.
            DestroyImmediate(BlackCamera.gameObject);
        }
        if (_fillScreen)
        {
            ResolutionUtil.AdjuestCameraRect(Camera.allCameras, OriginalRes.width, OriginalRes.height);
            int calcHeight = Mathf.CeilToInt(0.625f * OriginalRes.width);
            Screen.SetResolution(OriginalRes.width, calcHeight, true);
        }
        else
        {
            Screen.SetResolution(OriginalRes.width, OriginalRes.height, true);
            //  wait switch resolution next frame
            yield return null;
            float scaleHeight = 
                ResolutionUtil.AdjuestCameraRect(Camera.allCameras, DesignWidth, DesignHeight);
            if (!Mathf.Approximately(1, scaleHeight))
            {
                Log.Write(LogLevel.INFO, "-----create black screen camera");
                BlackCamera = ResolutionUtil.CreateBlackCamera(-10, true);
            }               
        }
    }

    void InitAndoidSdk()
    {
        try
        {
            // Calls initSDK on the current Android activity. Any exception is logged and
            // swallowed, so Start carries on.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                if (jc != null)
                {
                    AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    if (jo != null)
                    {
                        jo.Call("initSDK");
                    }
                }
            }
        }
        catch (Exception)
        {
            Log.Write(LogLevel.ERROR, "InitAndoidSdk FAIL has exception");
        }
    }

    void InitIosSdk()
    {
    }

    /// <summary>
    /// createBlackCamera only controls whether a black camera is added. The orthographic size is
    /// adjusted either way.
    /// </summary>
    public void AdaptiveUICamera(bool createBlackCamera)
    {
        if (UICamera == null)
        {
            return;
        }
        float STANDARD_UI_RATE = StandardSize.x / StandardSize.y;
        float uiRate = (float)Screen.width / Screen.height;
        // Only screens narrower than 16:9 are changed. On 1024x768, uiRate is 1.333 and the scale
        // is 1.778/1.333 = 1.333, so the orthographic size grows by a third and the full design
        // width stays in view.
        if (uiRate < STANDARD_UI_RATE) 
        {
            float scale = STANDARD_UI_RATE / uiRate;
            CameraScale = scale;
            // Multiplies the current size instead of setting it, so each call compounds the
            // factor.
            UICamera.orthographicSize *= scale;
        }
        if (createBlackCamera)
        {
            Log.Write(LogLevel.INFO, "-----create black screen camera");
            BlackCamera = ResolutionUtil.CreateBlackCamera(-10, true);
        }

        Log.Write(LogLevel.INFO, "-----UI camera orthographic size:{0}", UICamera.orthographicSize);
    }

    /// <summary>
    /// Converts the screen size into UIRoot units. With activeHeight 540 on a 1920x1080 screen the
    /// scale is 0.5, which gives 960x540. Without a UIRoot the scale stays 1.
    /// </summary>
    void CalculateScreenWidthHeight()
    {
        float scale = 1;
        if (_UIRoot != null)
        {
            scale = (float)_UIRoot.activeHeight / Screen.height;
        }
        _realScreenWidth = Mathf.CeilToInt(Screen.width * scale);
        _realScreenHeight = Mathf.CeilToInt(Screen.height * scale);

        Log.Write(LogLevel.INFO, "-----real screen adaptive width:{0},height:{1}", _realScreenWidth, _realScreenHeight);
    }

    /// <summary>
    /// Screens relatively taller than the 540/960 design ratio get a manualHeight that keeps the
    /// 960 design width. Wider or equal screens keep 540.
    /// </summary>
    void AdaptiveManualHeight()
    {
        float DESIGN_RATE = Convert.ToSingle(DesignHeight) / DesignWidth;
        if (_UIRoot == null)
        {
            return;
        }
        // On 1024x768 the ratio 0.75 exceeds 0.5625, so manualHeight becomes 960/1024*768 = 720.
        if (Convert.ToSingle(Screen.height) / Screen.width > DESIGN_RATE)
        {
            _UIRoot.manualHeight =
                Mathf.RoundToInt(Convert.ToSingle(DesignWidth) / Screen.width * Screen.height);
        }
        else
        {
            _UIRoot.manualHeight = DesignHeight;
        }

        Log.Write(LogLevel.INFO, "-----UIRoot manualHeight:{0}", _UIRoot.manualHeight);
    }

    /// <summary>
    /// Does nothing when there is no black camera. Passing false switches it off.
    /// </summary>
    public void AdaptiveBlackScreenCamera(bool fullScreen, int depth = 0)
    {
        if (BlackCamera == null)
        {
            return;
        }
        // Turning it on only acts when it is off, so an already enabled camera keeps its depth.
        // The depth becomes 0, or the given depth when that is nonzero.
        if (fullScreen && !BlackCamera.enabled)
        {
            BlackCamera.enabled = true;
            BlackCamera.depth = 0;
            if (depth != 0)
            {
                BlackCamera.depth = depth;
            }
        }
        else if (!fullScreen)
        {
            BlackCamera.enabled = false;
        }
    } 

    /// <summary>
    /// Set in Start from the WeUIRoot child. While it is null, CalculateScreenWidthHeight falls
    /// back to a scale of 1 and AdaptiveManualHeight returns early.
    /// </summary>
    static public UIRoot _UIRoot = null;

    public void AdaptiveBackgroundUI(UIWidget backgroundSprite)
    {
        if (backgroundSprite == null)
        {
            return;
        }
        // Only a sprite smaller than the UI-space screen is resized. Its new size is the design
        // size times the larger of the two screen-to-design ratios, so it covers both axes:
        // 1280x1024 gives ratios 1.333 and 1.896, so 1820x1024.
        if (_realScreenWidth > backgroundSprite.width || _realScreenHeight > backgroundSprite.height)
        {
            int height = Mathf.RoundToInt(DesignHeight * _heightScale);
            int width = Mathf.RoundToInt(DesignWidth * _heightScale);
            if (_heightScale <= _widthScale)
            {
                height = Mathf.RoundToInt(DesignHeight * _widthScale);
                width = Mathf.RoundToInt(DesignWidth * _widthScale);
            }
            backgroundSprite.SetDimensions(width, height);
        }
    }

    // Set Full Screen Sprite
    public void AdaptiveFullScreenUI(UIWidget fullScreenSprite)
    {
        // Scales the UI-space size by CameraScale to match the enlarged camera view, so 960x720
        // with a scale of 1.333 becomes 1280x960.
        fullScreenSprite.SetDimensions(
            Mathf.RoundToInt(_realScreenWidth * CameraScale), 
            Mathf.RoundToInt(_realScreenHeight * CameraScale));
    }

    void Update()
    {
        if (onUpdate != null)
        {
            onUpdate();
        }

        // The Android back key offers to quit only while the update is still in progress.
        if (HotUpdate && _updateState != EUpdateStatus.eUpdateFinish)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // GetKeyDown is true only in the frame the key goes down, so the prompt is
                // requested once a press.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    UIEventListener.VoidDelegate ok = OnExit;
                    tinyUI.ShowMessageBox(ok, null, StringTable.STR_72);
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        if (onDestroy != null)
        {
            onDestroy();
        }
    }

    void OnExit(GameObject go)
    {
        Application.Quit();
    }

    /// <summary>
    /// On Android, hands the downloaded APK path to a Java InstallApk class. On other platforms it
    /// does nothing.
    /// </summary>
    void OnInstall(GameObject go)
    {
        Log.Write(LogLevel.INFO, "install game bundle: {0}", UpdateManager.Instance._apkDownloadPath);
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jo = new AndroidJavaClass("com.bralevan.tiantang.InstallApk"))
            {
                jo.CallStatic("install", UpdateManager.Instance._apkDownloadPath);
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
    }

    /// <summary>
    /// The hook runs before the download wait, so its work happens while transfers may still be
    /// active.
    /// </summary>
    void OnApplicationQuit()
    {
        if (onApplicationQuit != null)
        {
            onApplicationQuit();
        }

        if (HotUpdate && _updateState != EUpdateStatus.eUpdateFinish)
        {
            // wait for save updated file to PersistentDataPath thread finish: the stop ends each
            // transfer at its next check. A second at most, so a thread that died cannot hold the
            // quit.
            HttpLoader.Instance.Stop();
            int waitCount = 0;
            while (HttpLoader.Instance.Working && waitCount++ < 20)
            {
                Thread.Sleep(50);
            }
        }

        // Closes the log last, so lines written by the hook and the wait above still reach the
        // file.
        MobileUtil.NeverSleep(false);
        Log.Close();
    }

    /// <summary>
    /// Last stage reported by the update check. Update and OnApplicationQuit read it to tell
    /// whether the update is still running.
    /// </summary>
    EUpdateStatus _updateState = EUpdateStatus.eUpdateNone;
    /// <summary>
    /// Set at eUpdateAPK, so the finish stage offers the install prompt instead of loading modules.
    /// </summary>
    bool _updateAPK = false;
    /// <summary>
    /// Called by the update check for each stage. The stage is stored before any handling, so
    /// Update and quit always see the latest one, including failure.
    /// </summary>
    void OnUpdateStateCallback(EUpdateStatus state, int errorCode = (int)EUpdateError.eUpdateSucc, string errorTips = null)
    {
        _updateState = state;
        switch (state)
        {
            case EUpdateStatus.eUpdateReady:
                {
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eUpdateReady");
                    tinyUI.ShowLoadingUI(false);
                    MobileUtil.SceneSate = ESceneState.eSceneLoaded;
                    break;
                }
            case EUpdateStatus.eCheckNetState:
                {
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eCheckNetState");
                    break;
                }
            case EUpdateStatus.eCheckAssetSite:
                {
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eCheckAssetSite");
                    break;
                }
            case EUpdateStatus.eCheckVersionInfo:
                {
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eCheckVersionInfo");
                    break;
                }
            case EUpdateStatus.eCheckUpdateInfo:
                {
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eCheckUpdateInfo");
                    break;
                }
            case EUpdateStatus.eUpdateAssets:
                {
                    tinyUI.HideWaitTip();
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eUpdateAssets");
                    tinyUI.SetLoadingProgress(0, StringTable.STR_60);
                    break;
                }
            case EUpdateStatus.eUpdateAPK:
                {
                    _updateAPK = true;
                    tinyUI.HideWaitTip();
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eUpdateAPK");
                    break;
                }
            case EUpdateStatus.eUpdateFinish:
                {
                    Log.Write(LogLevel.INFO, "EUpdateStatus.eUpdateFinish");

                    // After an APK download the player is asked to install, and module loading for
                    // this run stops here.
                    if (_updateAPK && UpdateManager.Instance.HaveUpdated)
                    {
                        tinyUI.EnableProgress(false);
                        UIEventListener.VoidDelegate ok = OnInstall;
                        tinyUI.ShowMessageBoxNoCancel(ok, null, StringTable.STR_17);
                        return;
                    }

                    tinyUI.SetLoadingProgress(0.5f, StringTable.STR_6);
                    Log.Write(LogLevel.INFO, "Current Version:{0}", UpdateManager.Instance.CurrVersion);

                    // With no update applied, the four built-in module names are used. After an
                    // update, the current list is kept and saved under ModulesKey instead.
                    if (!UpdateManager.Instance.HaveUpdated)
                    {
                        DLLModules[0] = "UNet";
                        DLLModules[1] = "Protocol";
                        DLLModules[2] = "Main";
                        DLLModules[3] = "LuaBing";
                    }
                    else
                    {
                        // Each slot is followed by a semicolon, so five slots always give five
                        // separators; a null slot adds nothing but its separator.
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < DLLModules.Length; i++)
                        {
                            sb.Append(DLLModules[i]);
                            sb.Append(';');
                        }
                        PlayerPrefs.SetString(ModulesKey, sb.ToString());
                    }

                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    ModuleLoader loader = gameObject.AddComponent<ModuleLoader>();
                    loader.Load(DLLModules, 1);
                    break;
                }
            case EUpdateStatus.eUpdateFailure:
                {
                    Log.Write(LogLevel.ERROR, "EUpdateStatus.eUpdateFailure");
                    // Only eUpdateNone has its own step, which hides the wait tip. Every failure
                    // code then reaches the same single-button box, which quits.
                    switch (errorCode)
                    {
                        case (int)EUpdateError.eUpdateSucc:
                            {

                                break;
                            }
                        case (int)EUpdateError.eUpdateNone:
                            {
                                tinyUI.HideWaitTip();
                                break;
                            }
                        case (int)EUpdateError.eUpdateVersion:
                            {

                                break;
                            }
                        case (int)EUpdateError.eUpdateNetStateFail:
                            {

                                break;
                            }
                        case (int)EUpdateError.eUpdateAssetSite:
                            {

                                break;
                            }
                        case (int)EUpdateError.eUpdateInfoFail:
                            {

                                break;
                            }
                        case (int)EUpdateError.eUpdateAssetsFail:
                            {

                                break;
                            }
                        case (int)EUpdateError.eUpdateChecksumError:
                            {

                                break;
                            }
                        default:
                            {

                                break;
                            }
                    }
                    UIEventListener.VoidDelegate ok = OnExit;
                    tinyUI.ShowMessageBoxNoCancel(ok, null, errorTips);
                    break;
                }
            default:
                {
                    break;
                }
        }
    }
}
