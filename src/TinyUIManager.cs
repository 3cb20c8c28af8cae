/*
 * Builds a minimal startup UI from an asset bundle before the main game UI exists: a loading
 * screen, a wait spinner and two message boxes. It then routes show and hide requests to them.
 * Init starts a coroutine that loads the startup bundle from the path UpdateManager picks; if any
 * screen fails to build, it retries once from the streaming assets copy. Startup and Working
 * become true only after all four screens are built, and UpdateManager.CheckUpdate yields until
 * Startup is true. Each Show method calls its screen's Init on first use and logs an error if that
 * screen was never built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TinyUIManager : MonoBehaviour {
	/// <summary>
	/// Relative path of the startup bundle; GetLocalAssetPath resolves it to either the downloaded
	/// copy or the streaming assets copy.
	/// </summary>
	private static readonly string StartupAsset = "Startup/Startup_1.asset";    
    private static readonly string LoadingPrefab = "S_LoadScene";
    private static readonly string WaitTipPrefab = "S_ReadTip";
    private static readonly string MessageBoxPrefab = "S_MessageBox";
    private static readonly string MessageBoxNoPrefab = "S_MessageBoxWithNoCancle";
    /// <summary>
    /// Set in Awake; Instance returns it without creating anything, so it is null until a
    /// TinyUIManager has awoken.
    /// </summary>
    private static TinyUIManager  _instance = null;
    private GameObject _loadingGO = null;
    private GameObject _waittipGO = null;
    private GameObject _messageboxGO = null;
    private TLoadingUI _loadingUI = null;
    private TWaitTip _waittipUI = null;
    private TMessageBox _messageboxUI = null;
    private GameObject _messageboxNoGO = null;
    private TMessageBox _messageboxNoUI = null;
    private Transform _parentTF = null;
    /// <summary>
    /// Each _init flag records whether the matching screen's Init has already run, so later
    /// requests only show it.
    /// </summary>
    private bool _initLoading = false;
    private bool _initWaitTip = false;
    private bool _initMessagebox = false;
    private bool _initMessageboxNo = false;

    
    public static TinyUIManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Set only when OnLoadStartupAsset builds all four screens; nothing here clears it.
    /// </summary>
    public bool Startup { get; set; }

    /// <summary>
    /// Gates Hide: teardown happens only while this is true, and Hide clears it, so a second call
    /// does nothing.
    /// </summary>
    public bool Working { get; set; }   

    void Awake() 
    {
        // Searches this object and its children, inactive ones included, and keeps the first
        // match.
        _instance = GetComponentsInChildren<TinyUIManager>(true)[0];
    }

    public void Init() 
    {
        // Loading is asynchronous, so callers must wait for Startup before assuming any screen
        // exists.
        StartCoroutine(_LoadStartupAsset());
    }

    /// <summary>
    /// Hides the loading and wait screens, then destroys each controller component before its
    /// GameObject and nulls every reference. Later Show calls therefore hit their null checks and
    /// log instead of touching destroyed objects.
    /// </summary>
    public void Hide() 
    {
        if (Working)
        {
            if (null != _loadingUI)
            {
                _loadingUI.Hide();
            }
            if(null != _waittipUI)
            {
                _waittipUI.Hide();
            }
            if (null != _loadingUI)
            {
                Destroy(_loadingUI);
                _loadingUI = null;
            }
            if (null != _waittipUI)
            {
                Destroy(_waittipUI);
                _waittipUI = null;
            }
            if (null != _messageboxUI)
            {
                Destroy(_messageboxUI);
                _messageboxUI = null;
            }
            if (null != _messageboxNoUI)
            {
                Destroy(_messageboxNoUI);
                _messageboxNoUI = null;
            }
            if(null != _loadingGO)
            {
                Destroy(_loadingGO);
                _loadingGO = null;
            }
            if(null != _waittipGO)
            {
                Destroy(_waittipGO);
                _waittipGO = null;
            }
            if (null != _messageboxGO)
            {
                Destroy(_messageboxGO);
                _messageboxGO = null;
            }
            if (null != _messageboxNoGO)
            {
                Destroy(_messageboxNoGO);
                _messageboxNoGO = null;
            }
            Working = false;
            Destroy (_instance);
        }      
    }

    private IEnumerator _LoadStartupAsset() 
    {
        // GetLocalAssetPath returns a file URL for a downloaded copy in the data folder, or the
        // streaming assets path when hot update is off, shipped assets are in use or no copy
        // exists.
        string startURL = UpdateManager.Instance.GetLocalAssetPath(StartupAsset);
        Log.Write(LogLevel.INFO, "Load startup   {0}", startURL);
        WWW www = new WWW(startURL);
        // Polls once per frame until the request finishes.
        while (!www.isDone)
        {
            yield return null;
        }
        // This failure ends the coroutine with no retry, so Startup stays false and CheckUpdate
        // keeps waiting.
        if(!string.IsNullOrEmpty(www.error))
        {           
            Log.Write(LogLevel.ERROR, "can't load startup asset: {0}", startURL);
            www.Dispose();
            www = null;
            yield break;
        }

        // False means the bundle was null or one prefab step failed; the retry reads the streaming
        // assets copy directly and does not call GetLocalAssetPath.
        if (!OnLoadStartupAsset(www.assetBundle))
        {
            // The screens the first bundle built are built again from the fallback copy.
            foreach (GameObject built in new GameObject[] { _loadingGO, _waittipGO, _messageboxGO, _messageboxNoGO })
            {
                if (null != built)
                {
                    Destroy(built);
                }
            }
            if (null != www.assetBundle)
            {
                // Unload(false) frees the bundle's data but keeps objects already loaded from it.
                www.assetBundle.Unload(false);
            }
            www.Dispose();
            www = null;
            startURL = MobileUtil.StreamingAssets + StartupAsset;
            Log.Write(LogLevel.INFO, "Load startup   {0}", startURL);
            www = new WWW(startURL);
            while (!www.isDone)
            {
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                Log.Write(LogLevel.ERROR, "reload startup asset error: {0}", startURL);
                www.Dispose();
                www = null;
                yield break;
            }
            // The second result is not checked; whatever it built stays, and Startup tells whether
            // all four screens exist.
            OnLoadStartupAsset(www.assetBundle);
        }
        // On both success paths www is still set here, so the request is disposed whichever bundle
        // was used.
        if (null != www)
        {
            www.Dispose();
            www = null;
        }
    }

    /// <summary>
    /// Builds the screens in a fixed order: loading, wait tip, message box, then the box without
    /// cancel. For each one it loads the prefab, instantiates it under the Center node, deactivates
    /// it and attaches its controller by type name through ModuleLoader. The first failure jumps to
    /// _End and returns false, leaving earlier screens built and later references null on a first
    /// run.
    /// </summary>
    private bool OnLoadStartupAsset(AssetBundle ab) 
    {
        if(null == ab)
        {
            Log.Write(LogLevel.ERROR, "OnLoadStartupAsset ab == null");
            return false;
        }
        Log.Write(LogLevel.INFO, "-----startup tiny UI...");

        // All screens are parented under the Center child of GameEntry's UI root, so that root
        // must exist before Init runs.
        _parentTF = GameEntry.Instance().UIRootTF.FindChild("Center"); // 默认将UI实例添加到Center

        GameObject loadGO = ab.Load(LoadingPrefab) as GameObject;
        if(null == loadGO)
        {
            Log.Write(LogLevel.ERROR, "load LoadingPrefab failure.");
            goto _End;
        }
        // The prefab's own local position and rotation are applied again after parenting.
        _loadingGO = Instantiate(loadGO, _parentTF, loadGO.transform.localPosition, loadGO.transform.localRotation.eulerAngles);
        if(null == _loadingGO)
        {
            Log.Write(LogLevel.ERROR, "Instantiate LoadingPrefab failure.");
            goto _End;
        }
        // Kept inactive until the matching Init or Show call displays it.
        _loadingGO.SetActive(false);
        // The controller is added by type name; a null result counts as failure.
        _loadingUI = ModuleLoader.AddComponent(_loadingGO, "TLoadingUI") as TLoadingUI;
        if(null == _loadingUI)
        {
            Log.Write(LogLevel.ERROR, "AddComponent TLoadingUI failure.");
            goto _End;
        }

        loadGO = ab.Load(WaitTipPrefab) as GameObject;
        if (null == loadGO)
        {
            Log.Write(LogLevel.ERROR, "load WaitTipPrefab failure.");
            goto _End;
        }
        _waittipGO = Instantiate(loadGO, _parentTF, loadGO.transform.localPosition, loadGO.transform.localRotation.eulerAngles);
        if (null == _waittipGO)
        {
            Log.Write(LogLevel.ERROR, "Instantiate WaitTipPrefab failure.");
            goto _End;
        }
        _waittipGO.SetActive(false);
        _waittipUI = ModuleLoader.AddComponent(_waittipGO, "TWaitTip") as TWaitTip;
        if (null == _waittipUI)
        {
            Log.Write(LogLevel.ERROR, "AddComponent TWaitTip failure.");
            goto _End;
        }

        loadGO = ab.Load(MessageBoxPrefab) as GameObject;
        if (null == loadGO)
        {
            Log.Write(LogLevel.ERROR, "load MessageBoxPrefab failure.");
            goto _End;
        }
        _messageboxGO = Instantiate(loadGO, _parentTF, loadGO.transform.localPosition, loadGO.transform.localRotation.eulerAngles);
        if (null == _messageboxGO)
        {
            Log.Write(LogLevel.ERROR, "Instantiate MessageBoxPrefab failure.");
            goto _End;
        }
        _messageboxGO.SetActive(false);
        _messageboxUI = ModuleLoader.AddComponent(_messageboxGO, "TMessageBox") as TMessageBox;
        if (null == _messageboxUI)
        {
            Log.Write(LogLevel.ERROR, "AddComponent TWaitTip failure.");
            goto _End;
        }

        loadGO = ab.Load(MessageBoxNoPrefab) as GameObject;
        if(null == loadGO)
        {
            Log.Write(LogLevel.ERROR, "load MessageboxNoCancel failure.");
            goto _End;
        }
        _messageboxNoGO = Instantiate(loadGO, _parentTF, loadGO.transform.localPosition, loadGO.transform.localRotation.eulerAngles);
        if(null == _messageboxNoGO)
        {
            Log.Write(LogLevel.ERROR, "Instantiate MessageboxNoCancel failure.");
            goto _End;
        }
        _messageboxNoGO.SetActive(false);
        // Uses the same controller type as the first box; the two differ only by the flag
        // ShowMessageBoxNoCancel passes to Init.
        _messageboxNoUI = ModuleLoader.AddComponent(_messageboxNoGO, "TMessageBox") as TMessageBox;
        if(null == _messageboxNoUI)
        {
            Log.Write(LogLevel.ERROR, "AddComponent TWaitTip failure.");
            goto _End;
        }

        // Reached only once all four screens and their controllers exist.
        Startup = true;
        Working = true;

   // The bundle is handed to UpdateManager on success and failure alike. Nothing here unloads it;
   // _LoadStartupAsset unloads a failed one before the fallback load.
   _End:
        UpdateManager.Instance.LoadingUiAb = ab;
        // On a jump to _End, Startup is still false unless an earlier load had already set it.
        return Startup;
    }

    /// <summary>
    /// Clones the prefab and keeps its exact name instead of Unity's "(Clone)" suffix. It then
    /// reparents the clone and sets its local position and rotation, the rotation given as Euler
    /// angles in degrees. Returns null for a null original.
    /// </summary>
    public GameObject Instantiate(GameObject original, Transform parent, Vector3 localPosition, Vector3 localRotation)
    {
        if(null == original)
        {
            return null;
        }
        GameObject go = Instantiate(original) as GameObject;
        go.name = original.name;
        // Assigning transform.parent keeps the world position, which is why local position and
        // rotation are set afterwards.
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;        
        go.transform.localRotation = Quaternion.Euler(localRotation);
        return go;
    }

    /// <summary>
    /// 适配界面
    /// </summary>
    public void AdaptiveUI()
    {
        // Only the loading screen is adapted; the other screens are left as built.
        if (null != _loadingUI)
            _loadingUI.AdaptiveUI();
    }

	public void ShowLoadingUI(bool enableProgress=false) 
    {
        if(null == _loadingUI)
        {
            Log.Write(LogLevel.ERROR, "ShowLoadingUI failure.");
            return;
        }
        // The first call runs Init with enableProgress, and later calls only Show, so the flag is
        // ignored after the first time; EnableProgress changes it later.
        if (!_initLoading)
        {
            _loadingUI.Init(enableProgress);
            _initLoading = true;
        }
        else
        {
            _loadingUI.Show();
        }		
	}
	
	public void ShowWaitTip(float interval=0, DelegateWaitTip callback=null) 
    {
        if(null == _waittipUI)
        {
            Log.Write(LogLevel.ERROR, "ShowWaitTip failure.");
            return;
        }
		if(!_initWaitTip)
		{
			// Init activates the object and finds the loadingimage child that the rotation in Show
			// needs.
			_waittipUI.Init();
            _waittipUI.Show(interval, callback);
			_initWaitTip = true;
        }
		else
		{
            _waittipUI.Show(interval, callback);
		}
	}

    /// <summary>
    /// Arguments are forwarded unchanged as object; UpdateManager passes
    /// UIEventListener.VoidDelegate handlers for confirm and cancel and a string for the content.
    /// </summary>
    public void ShowMessageBox(object onConfirm, object onCancel, object content, object confirmText=null, object arg5=null) 
    {
        if (null == _messageboxUI)
        {
            Log.Write(LogLevel.ERROR, "ShowMessageBox failure.");
            return;
        }
        if (!_initMessagebox)
        {
            // The box with a cancel button gets Init(false) and the no-cancel box gets Init(true),
            // each once.
            _messageboxUI.Init(false);
            _initMessagebox = true;
        }
        // Content is set before every Show, so a reused box always displays the latest message.
        _messageboxUI.MessageBox(onConfirm, onCancel, content, confirmText, arg5);
        _messageboxUI.Show();
    }

    public void ShowMessageBoxNoCancel(object onConfirm, object onCancel, object content)
    {
        if (null == _messageboxNoUI)
        {
            Log.Write(LogLevel.ERROR, "ShowMessageBoxNoCancel failure.");
            return;
        }
        if (!_initMessageboxNo)
        {
            _messageboxNoUI.Init(true);
            _initMessageboxNo = true;
        }
        _messageboxNoUI.MessageBox(onConfirm, onCancel, content, null, null);
        _messageboxNoUI.Show();
    }
    
    public void EnableProgress(bool enable)
    {
        if(null == _loadingUI)
        {
            Log.Write(LogLevel.ERROR, "EnableProgress failure.");
            return;
        }
        _loadingUI.EnableProgress(enable);
    }

    public void SetLoadingProgress(float progress, string tips)
    {
        if(null == _loadingUI)
        {
            Log.Write(LogLevel.ERROR, "SetLoadingProgress failure.");
            return;
        }
        // UpdateManager passes fractions such as 0.25 together with a tip string.
        _loadingUI.SetProgress(progress, tips);
    }

	public void HideWaitTip() 
    {
        if (null == _waittipUI)
        {
            Log.Write(LogLevel.ERROR, "HideWaitTip failure.");
            return;
        }
		// TWaitTip.Hide also cancels the timeout check, so a pending callback from ShowWaitTip
		// will not fire.
		_waittipUI.Hide();
	}
}
