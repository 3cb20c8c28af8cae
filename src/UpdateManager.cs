/*
 * Drives the startup update check as one coroutine, CheckUpdate, and holds the version and path
 * state the rest of the startup code reads. It waits for the tiny UI and the network, then reads
 * the version files from the data folder and from streaming assets. It reads a developer config to
 * build the URL of a server XML naming the asset root and the server versions. Next it either
 * offers a package download or compares binary asset manifests and downloads changed files through
 * HttpLoader, whose callback updates counters and flags that the coroutine polls. A complete
 * update writes the server manifest and version file into the data folder and reports
 * eUpdateFinish; most failures report eUpdateFailure with an error code and tip.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using Mono.Xml;
using System.Threading;

public class UpdateManager
{
    /// <summary>
    /// Byte counts are divided by MB to get the megabyte figures shown in progress tips and used
    /// for progress fractions.
    /// </summary>
    private const int MB = 1048576;
    
    private const int KB = 1024;
	
	/// <summary>
	/// Number of slots in _dllList, which the server manifest parse fills with Script entries from
	/// index 0.
	/// </summary>
	private const int MAX_MODULE_COUNT = 5;
	
    /// <summary>
    /// Volatile, like the other flags OnHttpLoadCallback sets, because CheckUpdate polls these
    /// while the loader's callback writes them.
    /// </summary>
    private volatile EUpdateErrorCode _errorCode = EUpdateErrorCode.eNone;

    private string _errorTips;

    private string _updateTips;
	
	private string _currApkName;

    private float _currProgress = 0f;

    private bool _isEmptyAssetApk = false;
	
	private static UpdateManager s_instance;
	
	private static readonly string AssetMasterFile = "wwwResource.asset";
	
	private static readonly string AssetExtendFile = "wwwExtend.txt";
	
	/// <summary>
	/// Version text whose first three lines have the form key:value, read by position in
	/// ReadVersion.
	/// </summary>
	private static readonly string VersionFile = "newVersion.txt";
	
	private static readonly string AssetExt = ".asset";
	
	/// <summary>
	/// Not readonly: SetWebRootSite replaces it with the server XML's AssetRoot. WebRoot caches its
	/// value on first read, so this must change before any server path is built.
	/// </summary>
	private static string WebSite_Root = "http://203.0.113.33/game/publish/";
	
	private static readonly string WebSite_Remote1 = "http://203.0.113.10/game/publish/";
	
	private static readonly string WebSite_Remote2 = "http://203.0.113.239/game/publish/";

    /// <summary>
    /// Created on first access; the class is not a MonoBehaviour, so a component must start
    /// CheckUpdate as a coroutine.
    /// </summary>
    public static UpdateManager Instance
    {
        get
        {
			if(s_instance == null)
			{
            	s_instance = new UpdateManager();
			}
            return s_instance;
        }
    }

    /// <summary>
    /// Filled by the server manifest parse, one entry per Script asset at the same index as its
    /// name in GameEntry's DLLModules.
    /// </summary>
    public AssetItem[] _dllList = new AssetItem[MAX_MODULE_COUNT];

    public bool HaveUpdated 
    { get; set; }
	
	private string m_appFileExt;
	/// <summary>
	/// Computed once and cached; the Windows editor is treated like Android. Platforms not listed
	/// leave it null, so the package name becomes just the version string.
	/// </summary>
	public string AppFileExt 
	{
        get 
        {
            if (!string.IsNullOrEmpty(m_appFileExt))
            {
                return m_appFileExt;
            }

            if (Application.platform == RuntimePlatform.Android
				|| Application.platform == RuntimePlatform.WindowsEditor)
            {
                m_appFileExt = ".apk";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_appFileExt = ".ipa";
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                m_appFileExt = ".exe";
            }
            else if (Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                m_appFileExt = ".swf";
            }

            return m_appFileExt;
		}
		
		set
		{
			m_appFileExt = value;
		}
	}
	
	/// <summary>
	/// The _sdcard versions come from the data folder's version file, the _internal ones from
	/// streaming assets and the _server ones from the server XML. All default to 0.0.0.0.
	/// </summary>
	public string _sdcardApkVersion = "0.0.0.0";

    public string _sdcardAssetVersion = "0.0.0.0";

    public string _internalApkVersion = "0.0.0.0";
	
	public string _internalAssetVersion = "0.0.0.0";
	
	public string _serverApkVersion = "0.0.0.0";
	
	public string _serverAssetVersion="0.0.0.0";
	
	/// <summary>
	/// Expected MD5 of the downloaded server manifest bytes, taken from the XML's assetChecksum
	/// field.
	/// </summary>
	public string _serverVersionMD5 = string.Empty;
	
	/// <summary>
	/// Full data folder path of the package file, named after the server package version plus
	/// AppFileExt.
	/// </summary>
	public string _apkDownloadPath = string.Empty;
   
    private string m_webRoot;
	
	private string m_currVersion;
	
	public string CurrVersion
	{
		get
		{
			return m_currVersion;
		}
	}

    /// <summary>
    /// Appends a platform folder to WebSite_Root, for example Android/ on Android and in the
    /// Windows editor. The result is cached while non-empty, so a later change to WebSite_Root is
    /// not seen unless this is cleared.
    /// </summary>
    public string WebRoot
    {
        get
        {
            if (!string.IsNullOrEmpty(m_webRoot))
            {
                return m_webRoot;
            }

            m_webRoot = WebSite_Root;

            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            {
				m_webRoot += "Android/";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_webRoot += "IOS/";
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                m_webRoot += "Standalone/";
            }
            else if (Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                m_webRoot += "WebPlayer/";
            }

            return m_webRoot;
        }

        set
        {
            m_webRoot = value;
        }
    }

    /// <summary>
    /// Starts at 1, meaning not yet checked; CheckUpdate sets 2 once reachable, then 2 for carrier
    /// data or 3 for any other connection.
    /// </summary>
    private int _networkState = 1;

    /// <summary>
    /// Rebuilt by SetWebRootSite in the version file's key:value line form. ReadVersion can parse
    /// it, and the same text is written as the new local version file.
    /// </summary>
    private StringBuilder m_serverVersion = new StringBuilder();

    public string GetLocalAssetPath(string assetName, string assetType = null)
    {       
        m_builder.Remove(0, m_builder.Length);

        if (!GameEntry.Instance().HotUpdate || _fromInternal)
        {
            if (!string.IsNullOrEmpty(assetType))
            {
                m_builder.AppendFormat("{0}{1}/{2}", MobileUtil.StreamingAssets, assetType, assetName);
            }
            else
            {
                m_builder.AppendFormat("{0}{1}", MobileUtil.StreamingAssets, assetName);
            }

            return m_builder.ToString();
        }
         
        if (!string.IsNullOrEmpty(assetType))
        {
            m_builder.AppendFormat("{0}{1}/{2}", MobileUtil.DataPath, assetType, assetName);
        }
        else
        {
            m_builder.AppendFormat("{0}{1}", MobileUtil.DataPath, assetName);
        }

        // The existence check uses the bare path, before the URL scheme is prefixed.
        if (!File.Exists(m_builder.ToString()))
        {
            if (_isEmptyAssetApk)
            {
                return null;
            }

            m_builder.Remove(0, m_builder.Length);

            if (!string.IsNullOrEmpty(assetType))
            {
                m_builder.AppendFormat("{0}{1}/{2}", MobileUtil.StreamingAssets, assetType, assetName);
            }
            else
            {
                m_builder.AppendFormat("{0}{1}", MobileUtil.StreamingAssets, assetName);
            }
        }
        else
        {
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_builder.Insert(0, "file://");
            }
            else
            {
                m_builder.Insert(0, "file:///");
            }
        }

        return m_builder.ToString();
    }

    /// <summary>
    /// Example: a name of Shared/x.asset with no type gives WebRoot + Shared/x.asset, and a type of
    /// APK places the name under WebRoot + APK/.
    /// </summary>
    public string GetServerAssetPath(string assetName, string assetType = null)
    {
        StringBuilder serverPath = new StringBuilder();

        if (!string.IsNullOrEmpty(assetType))
        {
            serverPath.AppendFormat("{0}{1}/{2}", WebRoot, assetType, assetName);
        }
        else
        {
            serverPath.AppendFormat("{0}{1}", WebRoot, assetName);
        }

        return serverPath.ToString();
    }

    /// <summary>
    /// Filled from the shipped manifest and keyed by relative path; the first entry for a path is
    /// kept.
    /// </summary>
    private Dictionary<string, AssetItem> localFileMap = new Dictionary<string, AssetItem>();

    /// <summary>
    /// Items from the server manifest, each shared dependency included only once.
    /// </summary>
    private List<AssetItem> serverFileList = new List<AssetItem>();

    private volatile bool _updateError = false;

    private volatile bool _needUpdateAPK = false;
	
	private volatile bool _needUpdateAsset = false;

    private volatile bool _confirmUpdate = false;

    private volatile bool _confirmUpdateAsset = false;

    private float _downloadSpeed = 0f;

    private float _updateTotalSize = 0f;

    private float _downloadedSize = 0f;

    private volatile int _updateTotalCount = 0;

    private volatile int _downloadedCount = 0;
	
	private string _errorDownFileStr = string.Empty;
	
	public AssetBundle LoadingUiAb;

    private bool _fromInternal = false;
	
	/// <summary>
	/// Data folder files whose length differs from the server size; they are deleted just before
	/// the download starts.
	/// </summary>
	private List<string> delFilePath = new List<string>();
	
	private StringBuilder m_builder = new StringBuilder();

    private string[] localstr;

    private string[] serverstr;

    private DirectoryInfo StoreRoot;

    /// <summary>
    /// Runs the whole check as a coroutine and reports each stage through callback. It must run
    /// after TinyUIManager.Init, since it yields until Startup is true. Steps run in a fixed order
    /// because each uses state from the one before: local versions, shipped versions, config,
    /// server XML, package check, then asset download.
    /// </summary>
    public IEnumerator CheckUpdate(GameObject go, UpdateStateCallback callback)
    {
        while (!TinyUIManager.Instance.Startup)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        if (callback != null)
        {
            callback.Invoke(EUpdateStatus.eUpdateReady, 0, null);
        }

        TinyUIManager.Instance.EnableProgress(true);

        TinyUIManager.Instance.SetLoadingProgress(0f, StringTable.STR_80);

        if (callback != null)
        {
            callback.Invoke(EUpdateStatus.eCheckNetState, 0, null);
        }

        // While unreachable it waits one second per pass, showing counts 1 to 7 of 8. On the next
        // pass the tip changes to a final failure text, but the loop keeps waiting until the
        // network becomes reachable.
        int checkTimes = 0;

        while (_networkState == 1)
        {
            if (checkTimes == 8)
            {
                Log.Write(LogLevel.ERROR, "network is not reachable.");

                _errorTips = StringTable.STR_13;

                TinyUIManager.Instance.SetLoadingProgress(0.1f, _errorTips);
            }

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                checkTimes++;

                if (checkTimes < 8)
                {
                    _errorTips = string.Format(StringTable.STR_7, checkTimes, 8);

                    TinyUIManager.Instance.SetLoadingProgress(0.1f, _errorTips);
                }

                yield return new WaitForSeconds(1f);
            }
            else
            {
                _networkState = 2;
            }
        }

        yield return new WaitForEndOfFrame();

        string versiontext = string.Empty;

        TinyUIManager.Instance.SetLoadingProgress(0.15f, StringTable.STR_56);

        StoreRoot = new DirectoryInfo(MobileUtil.DataPath);

        WWW versionRequest = null;

        if (StoreRoot.Exists && StoreRoot.GetFiles().Length > 0)
        {
			string localVersionPath = GetLocalAssetPath(VersionFile);

            versionRequest = new WWW(localVersionPath);

            while (!versionRequest.isDone)
            {
                yield return null;
            }

            if (versionRequest.error != null)
            {
                Log.Write(LogLevel.ERROR, "Load local version file error:" + localVersionPath);

                versionRequest.Dispose();

                _errorCode = EUpdateErrorCode.eErrorParse;

                _errorTips = StringTable.STR_84;

                if (callback != null)
                {
                    callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
                }

                yield break;
            }

            if (callback != null)
            {
                callback.Invoke(EUpdateStatus.eCheckVersionInfo, 0, null);
            }

            versiontext = versionRequest.text;

            // A file with fewer than three non-empty lines yields nulls here, and CompareVersion
            // treats a null as not newer.
            string[] versionSD = ReadVersion(versionRequest.text);

            _sdcardApkVersion = versionSD[0];

            _sdcardAssetVersion = versionSD[1];

            m_currVersion = _sdcardApkVersion;
        }

        TinyUIManager.Instance.SetLoadingProgress(0.2f, StringTable.STR_56);

		// The shipped version file is always read from streaming assets, whatever
		// GetLocalAssetPath would choose.
		string apkVersionPath = MobileUtil.StreamingAssets + VersionFile;

        WWW apkVersionRequest = new WWW(apkVersionPath);

        while (!apkVersionRequest.isDone)
        {
            yield return null;
        }

        if (apkVersionRequest.error != null)
        {
            Log.Write(LogLevel.ERROR, "Load apk version file error:" + apkVersionPath);

            apkVersionRequest.Dispose();

            _errorCode = EUpdateErrorCode.eErrorParse;

            _errorTips = StringTable.STR_84;

            if (callback != null)
            {
                callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
            }

            yield break;
        }

        string[] version = ReadVersion(apkVersionRequest.text);

        _internalApkVersion = version[0];
		
		_internalAssetVersion = version[1];
		
		if(_internalAssetVersion == "0.0.0.0")
		{
			Log.Write(LogLevel.INFO, "当前是1个空白包");
			
			_isEmptyAssetApk = true;
            
            _fromInternal = false;
		}
					
		if(CompareVersion(_internalAssetVersion, _sdcardAssetVersion) > 0 && !_isEmptyAssetApk)
		{
			if(StoreRoot.Exists)
			{
				DirectoryInfo[] dirs = StoreRoot.GetDirectories();
				
				foreach(DirectoryInfo dir in dirs)
				{
					dir.Delete(true);
				}
				
				FileInfo[] files = StoreRoot.GetFiles();
				
				foreach(FileInfo file in files)
				{
					file.Delete();
				}
			}
			
			_fromInternal = true;

            _sdcardAssetVersion = _internalAssetVersion;
		}
		
        yield return new WaitForEndOfFrame();

        TinyUIManager.Instance.SetLoadingProgress(0.25f, StringTable.STR_57);

        // Reachability is sampled again here and is not rechecked later in the run.
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            _networkState = 2;
        }
        else
        {
            _networkState = 3;
        }

        if (callback != null)
        {
            callback.Invoke(EUpdateStatus.eCheckAssetSite, 0, null);
        }
		
		TinyUIManager.Instance.SetLoadingProgress(0.3f, StringTable.STR_21);

        string resName = "developer_config.properties";

        string targetURL = MobileUtil.StreamingAssets + resName;

        // The config is read from streaming assets in the editor or when shipped assets are in
        // use, and otherwise through GetLocalAssetPath.
        if (!_fromInternal && !Application.isEditor)
        {
            targetURL = GetLocalAssetPath(resName);
        }

        bool haveExportCfg = true;
		
		// A null path, which happens only for an empty-asset package with no downloaded copy,
		// falls back to the streaming assets config.
		if (string.IsNullOrEmpty(targetURL))
        {
            targetURL = MobileUtil.StreamingAssets + resName;

            haveExportCfg = false;
        }

        WWW cfg = new WWW(targetURL);

        while (!cfg.isDone)
        {
            yield return null;
        }

        if (cfg.error != null)
        {
            Log.Write(LogLevel.ERROR, "get local config error:" + targetURL);

            cfg.Dispose();

            _errorCode = EUpdateErrorCode.eErrorLoad;

            _errorTips = StringTable.STR_83;

            if (callback != null)
            {
                callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
            }

            yield break;
        }

        string serverPath = string.Empty;

        string spid = string.Empty;
		
		string text = cfg.text;
		
		// Carriage returns and all spaces are stripped, and each line is split on =. Only lines
		// with exactly one = are used, and the three known keys are matched by exact name.
		text = text.Replace("\r", string.Empty);
		
		text = text.Replace("   ", string.Empty);
		
		text = text.Replace(" ", string.Empty);
		
		string[] lines = text.Split('\n');
		
		int nLineCount = lines.Length;
		
		string testinappid = string.Empty;
		
		for (int i = 0; i < nLineCount; ++i)
		{
			string[] keyValue = lines[i].Split('=');
			
			int nKeyValue = keyValue.Length;
			
			if (nKeyValue == 2)
			{
				if(keyValue[0] == "U8_AUTH_URL")
				{
					serverPath = keyValue[1];
				}
				
				else if(keyValue[0] == "newgame_spid")
				{
					spid = keyValue[1];
				}
				
				else if(keyValue[0] == "TESTIN_KEY")
				{
					testinappid = keyValue[1];
				}
			}
		}
		
		// Both the auth URL and spid are required; when both are missing, the missing URL is the
		// one reported.
		if (serverPath == string.Empty || spid == string.Empty)
        {
            _errorCode = EUpdateErrorCode.eErrorConfig;

            if (serverPath == string.Empty)
            {
                _errorTips = StringTable.STR_98;
            }
            else if (spid == string.Empty)
            {
                _errorTips = StringTable.STR_99;
            }

            if (callback != null)
            {
                callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
            }

            yield break;
        }

        // The auth URL is cut after its last slash and xml/new_<spid>.xml is appended. Example: a
        // URL ending in path/auth with spid 12 becomes .../path/xml/new_12.xml. A URL with no
        // slash past its first character only gets spid and .xml appended.
        if (serverPath != string.Empty)
        {
			int nLastIndex = serverPath.LastIndexOf('/');
			
			if (nLastIndex > 0)
			{
				serverPath = serverPath.Substring(0, nLastIndex + 1);
				
				serverPath += "xml/new_";
			}
        }
		
		if (spid != string.Empty)
        {
			serverPath += spid;
			
			serverPath += ".xml";
        }
		
		cfg.Dispose();

        cfg = null;

        Log.Write(LogLevel.INFO, "get web " + serverPath);

        int nTryTime = 0;

        string serverMsg = string.Empty;

        string errorMsg = string.Empty;

        // nTryTime is incremented before each request, so up to five requests are made; errorMsg
        // holds only the fourth failure's text.
        while (nTryTime <= 4)
        {
            nTryTime++;

            WWW web = new WWW(serverPath);

            while (!web.isDone)
            {
                yield return null;
            }

            if (web.error != null)
            {
                Log.Write(LogLevel.ERROR, "get web site error:" + serverPath + "__web.error try time:" + nTryTime.ToString());

                if (nTryTime == 4)
                {
                    errorMsg = web.error;
                }

                web.Dispose();

                web = null;
            }
            else
            {
                serverMsg = web.text;

                web.Dispose();

                web = null;

                break;
            }
        }

        if (serverMsg != string.Empty)
        {
            // Sets WebSite_Root, the server versions, the expected manifest MD5 and
            // m_serverVersion.
            SetWebRootSite(serverMsg);
        }
        else
        {
            _errorCode = EUpdateErrorCode.eErrorNet;

            // The error text is matched by substring to pick a tip; other errors show a generic
            // tip followed by the raw error.
            if (errorMsg.Contains("502"))
            {
                _errorTips = StringTable.STR_10;
            }
            else if (errorMsg.Contains("connect to host"))
            {
                _errorTips = StringTable.STR_9;
            }
            else if (errorMsg.Contains("resolve host"))
            {
                _errorTips = StringTable.STR_8;
            }
            else
            {
                _errorTips = StringTable.STR_97 + errorMsg;
            }
            if (callback != null)
            {
                callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
            }

            yield break;
        }
		
		// Any earlier file with this package name in the data folder is deleted before deciding.
		_currApkName = _serverApkVersion + AppFileExt;
		
		_apkDownloadPath = MobileUtil.DataPath + _currApkName;

        // The package is compared with the shipped package version, not the one in the data
        // folder.
        bool updateApk = CompareVersion(_serverApkVersion, _internalApkVersion) > 0;

        _needUpdateAPK = updateApk;
		
		if(File.Exists(_apkDownloadPath))
		{
			File.Delete(_apkDownloadPath);
		}

        if (updateApk)
        {
            if (callback != null)
            {
                callback.Invoke(EUpdateStatus.eUpdateAPK, 0, null);
            }

            // Confirm starts the download in OnUpdateAPK and cancel quits the application. The
            // loop then waits until OnHttpLoadCallback clears _needUpdateAPK on completion or an
            // error sets _updateError.
            TinyUIManager.Instance.ShowMessageBox((UIEventListener.VoidDelegate)OnUpdateAPK, (UIEventListener.VoidDelegate)OnCancel, StringTable.STR_39);

            while (_needUpdateAPK && !_updateError)
            {
                yield return new WaitForEndOfFrame();
            }

            HaveUpdated = !_updateError;
        }

        Log.Write(LogLevel.INFO, "serverApkVersion:{0}, internalApkVersion:{1}, serverAssetVersion:{2}, sdcardAssetVersion:{3}, internalAssetVersion:{4}",
            _serverApkVersion, _internalApkVersion, _serverAssetVersion, _sdcardAssetVersion, _internalAssetVersion);

        _needUpdateAsset = !updateApk && CompareVersion(_serverAssetVersion, _sdcardAssetVersion) > 0
            && CompareVersion(_serverAssetVersion, _internalAssetVersion) > 0;

            if (_needUpdateAsset)
            {
                if (callback != null)
                {
                    callback.Invoke(EUpdateStatus.eUpdateAssets, 0, null);
                }

                yield return new WaitForEndOfFrame();

                List<AssetItem> downloadList = new List<AssetItem>();

                if (versionRequest != null)
                {
                    localstr = ReadVersion(versionRequest.text);
                }
                else if (apkVersionRequest != null)
                {
                    localstr = ReadVersion(apkVersionRequest.text);
                }
                
                serverstr = ReadVersion(m_serverVersion.ToString());

                byte[] localBytes = null;

                // The shipped manifest is always read from streaming assets; for an empty-asset
                // package a failed read is tolerated and localBytes stays null.
                string localMasterPath = MobileUtil.StreamingAssets + AssetMasterFile;
				
				Log.Write(LogLevel.INFO, "本地资源清单{0}", localMasterPath);

                if (!string.IsNullOrEmpty(localMasterPath))
                {
                    WWW localManifestRequest = new WWW(localMasterPath);

                    while (!localManifestRequest.isDone)
                    {
                        yield return null;
                    }

                    if (localManifestRequest.error != null)
                    {
                        localManifestRequest.Dispose();

                        localManifestRequest = null;
						
						if (!_isEmptyAssetApk)
						{
							_errorCode = EUpdateErrorCode.eErrorParse;

							_errorTips = StringTable.STR_85;

							if (callback != null)
							{
								callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
							}

							yield break;
						}
					}
					else
					{
						// The manifest is a bundle whose main asset is a TextAsset holding the
						// binary manifest bytes.
						TextAsset localtxt = localManifestRequest.assetBundle.mainAsset as TextAsset;
						
						if (localtxt == null)
						{
							yield break;
						}
						
						localBytes = localtxt.bytes;
						
						localManifestRequest.assetBundle.Unload(false);

                        localManifestRequest.Dispose();

                        localManifestRequest = null;
					}
                }
				
				string serverMasterPath = GetServerAssetPath(AssetMasterFile);
				
				Log.Write(LogLevel.INFO, "加载服务器资源清单{0}", serverMasterPath);

                WWW serverManifestRequest = new WWW(serverMasterPath);

                while (!serverManifestRequest.isDone)
                {
                    yield return null;
                }

                if (serverManifestRequest.error != null)
                {
                    serverManifestRequest.Dispose();

                    _errorCode = EUpdateErrorCode.eErrorParse;

                    _errorTips = StringTable.STR_86;

                    if (callback != null)
                    {
                        callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
                    }

                    yield break;
                }

                // The MD5 of the whole downloaded bundle must equal assetChecksum from the server
                // XML; a mismatch reports failure with code 0 and no tip.
                string md5CheckSum = MobileUtil.GenMD5(serverManifestRequest.bytes);
                
				if(md5CheckSum != _serverVersionMD5)
				{
					Log.Write(LogLevel.INFO, "update version checksum is error !!! {0}", md5CheckSum);
					serverManifestRequest.Dispose();
					if (callback != null)
					{
						callback.Invoke(EUpdateStatus.eUpdateFailure, 0, null);
					}
					
					yield break;
				}
				
				TextAsset sertxt = serverManifestRequest.assetBundle.mainAsset as TextAsset;			
				
				if(sertxt == null)
				{
					serverManifestRequest.assetBundle.Unload(false);
					serverManifestRequest.Dispose();
					yield break;					
				}
				
				byte[] serverBytes = sertxt.bytes;
				
				// Fills downloadList from the size comparison and removes Shared files the server
				// no longer lists.
				UpdateListFromByte(serverBytes, localBytes, downloadList);

                if (downloadList.Count > 0)
                {	
					TinyUIManager.Instance.ShowLoadingUI(true);
					
					yield return new WaitForEndOfFrame();
					
                    Queue<HttpTask> taskQueue = new Queue<HttpTask>();

                    foreach (AssetItem item in downloadList)
                    {
                        // Sizes are summed in bytes, converted to megabytes and floored at 0.1 so
                        // progress never divides by a tiny total. Example: 52428 bytes gives 0.05
                        // MB, which is raised to 0.1.
                        _updateTotalSize += item._size;
    
                        HttpTask task = new HttpTask(GetServerAssetPath(item._relaPath), item._relaPath, item._checksum, EHttpFileType.HFT_SIMPLE);
    
                        taskQueue.Enqueue(task);
                    }

                    _updateTotalSize = _updateTotalSize / MB;
    
                    if (_updateTotalSize < 0.1f)
                    {
                        _updateTotalSize = 0.1f;
                    }

                    _updateTotalCount = taskQueue.Count;

                    Log.Write(LogLevel.INFO, "need update file count:{0}", _updateTotalCount);

                    // Off Wi-Fi the user must confirm before downloading, and cancel quits; on
                    // Wi-Fi the download is confirmed at once.
                    if (!MobileUtil.IsWifi)
                    {

                        UIEventListener.VoidDelegate onOK = (m_go) =>
                        {
                            _confirmUpdateAsset = true;
                        };

                        UIEventListener.VoidDelegate onCancel = OnCancel;

                        TinyUIManager.Instance.ShowMessageBox(onOK, onCancel, StringTable.STR_79, null, null);
                    }
                    else
                    {
                        _confirmUpdateAsset = true;
                    }

                    while (!_confirmUpdateAsset && !_updateError)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    if (_confirmUpdateAsset)
                    {
						// Stale files are removed only after confirmation, so a declined update
						// leaves the data folder as it was.
						if(delFilePath.Count != 0)
						{
							foreach(string path in delFilePath)
							{
								if(File.Exists(path))
								{
									File.Delete(path);
								}	
							}
						}	
						
						// Reset before Download so that ThreadHasStart reflects this run.
						HttpLoader.Instance.ResetThreadStartFlag();

                        HttpLoader.Instance.Download(taskQueue, OnHttpLoadCallback);

                        yield return new WaitForSeconds(1f);
						
						float lastTick = Time.realtimeSinceStartup;
						
						TinyUIManager.Instance.SetLoadingProgress(0f, StringTable.STR_47);

                        // Waits up to about three seconds for the loader to report it has started,
                        // then continues either way.
                        while (!HttpLoader.Instance.ThreadHasStart())
                        {							
							if (Time.realtimeSinceStartup - lastTick < 3)
							{
								yield return new WaitForSeconds(0.5f);
							}
							else
							{
								Log.Write(LogLevel.INFO, "HttpLoader.Instance.ThreadHasStart() == false 2");
								
								break;
							}
						}

                        // Polls every 0.2 seconds until all files complete, when
                        // OnHttpLoadCallback also clears _needUpdateAsset, or until an error is
                        // flagged. Every 15 seconds CheckNetState turns a recorded error code into
                        // _updateError.
                        while (_needUpdateAsset && !_updateError && _downloadedCount < _updateTotalCount)
                        {
                            yield return new WaitForSeconds(0.2f);

                            if (Time.realtimeSinceStartup - lastTick > 15)
                            {
                                CheckNetState(lastTick);

                                lastTick = Time.realtimeSinceStartup;
                            }
							
							if (_downloadSpeed > 0)
                            {
								// Without the FirstTimes key the tip is scaled to 70: 2 of 4 MB
								// shows as 35 of 70. The key is set in that branch, so later tips
								// use the real sizes.
								if (PlayerPrefs.HasKey("FirstTimes"))
                                {
                                    _updateTips = string.Format(StringTable.STR_48, _downloadedSize, _updateTotalSize, _downloadSpeed);
                                }
								else
								{
									PlayerPrefs.SetInt("FirstTimes", 0);
									float firstdownloadedSize = _downloadedSize * 70 / _updateTotalSize;//计算首次进度
									_updateTips = string.Format(StringTable.STR_48, firstdownloadedSize, 70, _downloadSpeed);
								}
                                TinyUIManager.Instance.SetLoadingProgress(_currProgress, _updateTips);
                            }
                        }
						
                        downloadList.Clear();
                    }
                }
				
				if (!_updateError)
                {
                    // With nothing to download both counts are 0, so the new manifest and version
                    // are written at once. A partial download leaves the old local version file in
                    // place.
                    if(_downloadedCount == _updateTotalCount)
                    {
                        // Writes the downloaded manifest bundle bytes into the data folder, so the
                        // next run compares against the server version.
                        MobileUtil.WriteByteFile(AssetMasterFile, serverManifestRequest.bytes);
                        MobileUtil.WriteStringFile(VersionFile, m_serverVersion.ToString());                     

                        GameEntry.Instance().CurrAssetVersion = _serverAssetVersion;     
							
						_sdcardAssetVersion = _serverAssetVersion;
                        
                        _fromInternal = false;

                        HaveUpdated = true;
                    }					
                }
				
                // Unload(false) keeps the TextAsset already read from the bundle.
                serverManifestRequest.assetBundle.Unload(false);
                serverManifestRequest = null;
            }//update Version

        if (apkVersionRequest != null)
        {
            apkVersionRequest.Dispose();
        }
        apkVersionRequest = null;

        if (versionRequest != null)
        {
            versionRequest.Dispose();
        }
        versionRequest = null;

        if (callback != null)
        {
            Log.Write(LogLevel.INFO, "downloaded file count: {0}", _downloadedCount);

            // Finish needs no error and equal counts; a run with no update at all has both counts
            // at 0 and also finishes.
            if (!_updateError && _downloadedCount == _updateTotalCount)
            {
				// 让用户看见进度条到100%
				
				yield return new WaitForSeconds(0.2f);

                callback.Invoke(EUpdateStatus.eUpdateFinish, 0, null);
            }
            else
            {
                if (string.IsNullOrEmpty(_errorTips))
                {
                    _errorTips = StringTable.STR_82;
                }

                callback.Invoke(EUpdateStatus.eUpdateFailure, (int)_errorCode, _errorTips);
				
				// For a missing file the progress tip shows the failed URL, or a generic text if
				// none was recorded.
				if (_errorCode == EUpdateErrorCode.eErrorNoFile)
				{
					if (_errorDownFileStr.Equals(string.Empty))
					{
						_errorDownFileStr = StringTable.STR_96;
					}
					
					TinyUIManager.Instance.SetLoadingProgress(0f, _errorDownFileStr);
				}
            }

            // The loader is stopped on every path that reaches here with a callback, whether the
            // run succeeded or failed.
            HttpLoader.Instance.Stop();
        }
    }

    /// <summary>
    /// Parses the server XML with Mono's SecurityParser and reads fields two levels below the root.
    /// The apk and asset versions are appended to m_serverVersion in XML order and ReadVersion
    /// reads them by position, so the server must list apkVersion before assetVersion. The checksum
    /// line ends without a newline.
    /// </summary>
    private void SetWebRootSite(string xml)
    {
        SecurityParser sp = new SecurityParser();
        sp.LoadXml(xml);
        SecurityElement se = sp.ToXml();

        m_serverVersion.Remove(0, m_serverVersion.Length);

        foreach (SecurityElement item in se.Children)
        {
            foreach (SecurityElement field in item.Children)
            {
                if (field.Tag == "AssetRoot")
                {
                    // A trailing slash is added when missing, so relative asset paths can be
                    // appended directly.
                    WebSite_Root = field.Text;
                    if (!WebSite_Root.EndsWith("/"))
                    {
                        WebSite_Root += "/";
                    }
                }
                else if (field.Tag == "apkVersion")
                {
                    _serverApkVersion = field.Text;
                    m_serverVersion.Append("apkVersion:");
                    m_serverVersion.Append(field.Text);
                    m_serverVersion.Append("\r\n");
                }
                else if (field.Tag == "assetVersion")
                {
                    _serverAssetVersion = field.Text;
                    m_serverVersion.Append("assetVersion:");
                    m_serverVersion.Append(field.Text);
                    m_serverVersion.Append("\r\n");
                }
                else if (field.Tag == "assetChecksum")
                {
                    _serverVersionMD5 = field.Text;
					
					                m_serverVersion.Append("assetChecksum:");
                    m_serverVersion.Append(field.Text);
                }
            }
        }
    } 

    /// <summary>
    /// Turns an error code recorded by OnHttpLoadCallback into _updateError and a tip, which ends
    /// the download loop in CheckUpdate. Timeout and load errors share the same tip; eNone sets no
    /// error.
    /// </summary>
    private void CheckNetState(float lastTick)
    {
        if (_errorCode == EUpdateErrorCode.eNone)
        {
            lastTick = Time.realtimeSinceStartup;
        }
        else if (_errorCode == EUpdateErrorCode.eErrorNoFile)
        {
            _updateError = true;
            _errorTips = StringTable.STR_96;
        }
        else if (_errorCode == EUpdateErrorCode.eErrorTimeout)
        {
            _updateError = true;
            _errorTips = StringTable.STR_90;
        }
        else if (_errorCode == EUpdateErrorCode.eErrorLoad)
        {
            _updateError = true;
            _errorTips = StringTable.STR_90;
        }
    }

    private string[] ReadVersion(string text)
    {
        char[] split = new char[2] { '\r', '\n' };

        string[] lines = text.Split(split, StringSplitOptions.RemoveEmptyEntries);

        string[] ver = new string[3];

        if (lines.Length >= 3)
        {
            // A line without a colon throws here, because Split then returns a single element.
            ver[0] = lines[0].Split(':')[1];

            if (string.IsNullOrEmpty(ver[0]))
            {
                ver[0] = "0.0.0.0";
            }

            ver[1] = lines[1].Split(':')[1];

            if (string.IsNullOrEmpty(ver[1]))
            {
                ver[1] = "0.0.0.0";
            }
            ver[2] = lines[2].Split(':')[1];
        }

        return ver;
    }

    private static int CompareVersion(string newVersion, string oldVersion)
    {
        if (newVersion == null || oldVersion == null)
        {
            return -1;
        }

        string[] newNums = newVersion.Split('.');

        string[] oldNums = oldVersion.Split('.');

        if (newNums.Length != oldNums.Length)
        {
            return -1;
        }
        int i = 0;
        for (i = 0; i < newNums.Length; ++i)
        {
            if (int.Parse(newNums[i]) > int.Parse(oldNums[i]))
            {
                return 1;
            }
            else if (int.Parse(newNums[i]) < int.Parse(oldNums[i]))
            {
                return -1;
            }
        }

        if (i == newNums.Length)
        {
            return 0;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Chooses downloads by size only. A data folder file is fetched again when its length differs
    /// from the server size and is queued for deletion. With no data folder file, a shipped
    /// manifest entry of the same size counts as present, and anything else is fetched. Then Shared
    /// files named after no server dependency are deleted. Returns whether anything needs
    /// downloading.
    /// </summary>
    private bool UpdateListFromByte(byte[] serverBytes, byte[] localBytes, List<AssetItem> downloadList)
    {
        if (serverBytes == null)
        {
            return false;
        }

        if (localBytes != null)
        {
            // localFileMap is never cleared, so entries from a previous call stay in it.
            ParseMasterBytes(localBytes, localFileMap);
        }
		
		Dictionary<string, AssetItem> sharedFileMap = new Dictionary<string, AssetItem>();

        // Also writes Script entry names into GameEntry's DLLModules and the matching items into
        // _dllList.
        ParseMasterBytes(serverBytes, serverFileList, GameEntry.Instance().DLLModules, sharedFileMap);

        string localPath = MobileUtil.DataPath;
		
        foreach (AssetItem item in serverFileList)
        {
            string path = localPath + item._relaPath;

            bool exist = File.Exists(path);//SD卡是否存在

            if (exist)
            {
                FileInfo file = new FileInfo(path);

                int nLocalLen = (int)file.Length;

                if (nLocalLen != item._size)
                {
					Log.Write(LogLevel.INFO, "1-downloadList {0}", path);
					
                    downloadList.Add(item);
					
					delFilePath.Add(path);
                }
            }
            else if (localFileMap.ContainsKey(item._relaPath))
            {
                AssetItem curritem = localFileMap[item._relaPath];

                if (curritem._size != item._size)
                {
					Log.Write(LogLevel.INFO, "2-downloadList {0}",item._relaPath);
					
                    downloadList.Add(item);
                }
            }
            else
            {
				Log.Write(LogLevel.INFO, "3-downloadList {0}",item._relaPath);
				
                downloadList.Add(item);
            }
        }
		
		// 删除服务器没有的共享文件
		string sharedFilePath = MobileUtil.DataPath + "Shared";
		
		DirectoryInfo sharedDir = new DirectoryInfo(sharedFilePath);
		
		if (sharedDir.Exists)
		{
			Log.Write(LogLevel.INFO, "ready delete no used share files");
			
			string[] fileNames = Directory.GetFiles(sharedFilePath);
			
			// Nothing is deleted when the server manifest lists no shared dependencies.
			if (fileNames.Length > 0 && sharedFileMap.Count > 0)
			{
				int nDeleteCount = 0;
				
				foreach (string file in fileNames)
				{
					// 获取文件名，不带扩展名
					
					string fileName = Path.GetFileNameWithoutExtension(file);
					
					// 如果该文件没有被服务器清单包含，则删除该无效文件
					
					if (!sharedFileMap.ContainsKey(fileName))
					{
						File.Delete(file);
						
						Log.Write(LogLevel.INFO, "Delete {0}", file);
						
						++nDeleteCount;
					}
				}
				
				Log.Write(LogLevel.INFO, "delete share files count: {0}", nDeleteCount);
			}
		}
		
		sharedFileMap.Clear();
		
        return downloadList.Count > 0;
    }

    /// <summary>
    /// Reads the binary manifest: a file header with a type count, then for each type an asset
    /// count, then for each asset a dependency count followed by its dependencies. Each asset
    /// becomes Type/Type_&lt;id&gt;.asset, or .png for Textures, and each dependency becomes
    /// Shared/&lt;id&gt;.asset. Example: type Models with id 42 gives Models/Models_42.asset. The
    /// first entry for a path wins, and an empty name stops parsing but keeps what was already
    /// added.
    /// </summary>
    private void ParseMasterBytes(byte[] bytes, Dictionary<string, AssetItem> assetMap)
    {
        MemoryStream stream = new MemoryStream(bytes);
		
        FileHeader file = new FileHeader();

        AssetHeaderFile.LoadFileHeader(stream, ref file);

        TypeHeader type = new TypeHeader();

        AssetHeader header = new AssetHeader();

        DepHeader dep = new DepHeader();
		
		StringBuilder sb = new StringBuilder();

        for (int i = 0; i < file.typeCount; ++i)
        {
            AssetHeaderFile.LoadTypeHeader(stream, ref type);

            if (string.IsNullOrEmpty(type.name))
            {
                Log.Write(LogLevel.ERROR, "check assetbundle typeHeader error");
                return;
            }

            for (int j = 0; j < type.assetCount; ++j)
            {
                AssetHeaderFile.LoadAssetHeader(stream, ref header);

                if (string.IsNullOrEmpty(header.name))
                {
                    Log.Write(LogLevel.ERROR, "check assetbundle assetHeader error");
                    return;
                }

                int aid = header.id;

                int asize = header.size;
				
				sb.Remove(0, sb.Length);

                sb.Append(type.name);

                sb.Append("/");

                sb.Append(type.name);

                sb.Append("_");

                sb.Append(aid.ToString());

                if (type.name == "Textures")
                {
                    sb.Append(".png");
                }
                else
                {
                    sb.Append(AssetExt);
                }

                AssetItem item = new AssetItem(sb.ToString(), asize);

                if (!assetMap.ContainsKey(item._relaPath))
                {
                    assetMap.Add(item._relaPath, item);
                }
				
				for (int k = 0; k < header.depCount; ++k)
                {
                    AssetHeaderFile.LoadDepHeader(stream, ref dep);

                    if (string.IsNullOrEmpty(dep.id))
                    {
                        Log.Write(LogLevel.ERROR, "check assetbundle depHeader error");
                        return;
                    }

                    string shareName = dep.id;

                    int nShareSize = dep.size;

                    sb.Remove(0, sb.Length);

                    sb.Append("Shared/");

                    sb.Append(shareName);

                    sb.Append(AssetExt);

                    if (!assetMap.ContainsKey(sb.ToString()))
                    {
                        AssetItem shareitem = new AssetItem(sb.ToString(), nShareSize);

                        assetMap.Add(shareitem._relaPath, shareitem);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same layout, but appends to a list, so duplicate asset paths are kept. Shared
    /// dependencies are added once each, keyed by bare dependency id in shareFileMap, which
    /// UpdateListFromByte uses to match file names without extension.
    /// </summary>
    private void ParseMasterBytes(byte[] bytes, List<AssetItem> assetList, string[] dllModules, Dictionary<string, AssetItem> shareFileMap)
    {
        if (bytes == null)
        {
            return;
        }

        MemoryStream stream = new MemoryStream(bytes);

        FileHeader fheader = new FileHeader();

        TypeHeader type = new TypeHeader();

        AssetHeader header = new AssetHeader();

        DepHeader dep = new DepHeader();

        AssetHeaderFile.LoadFileHeader(stream, ref fheader);
		
		StringBuilder sb = new StringBuilder();

        for (int i = 0; i < fheader.typeCount; ++i)
        {
            AssetHeaderFile.LoadTypeHeader(stream, ref type);

            if (string.IsNullOrEmpty(type.name))
            {
                Log.Write(LogLevel.ERROR, "check assetbundle typeHeader error");
                return;
            }
            // Reset for each type, although only Script entries advance it.
            int nModuleIndex = 0;
            for (int j = 0; j < type.assetCount; ++j)
            {
                AssetHeaderFile.LoadAssetHeader(stream, ref header);

                if (string.IsNullOrEmpty(header.name))
                {
                    Log.Write(LogLevel.ERROR, "check assetbundle assetHeader error");
                    return;
                }

                int aid = header.id;

                int asize = header.size;

                sb.Remove(0, sb.Length);

                sb.Append(type.name);

                sb.Append("/");

                sb.Append(type.name);

                sb.Append("_");

                sb.Append(aid.ToString());

                if (type.name == "Textures")
                {
                    sb.Append(".png");
                }
                else
                {
                    sb.Append(AssetExt);
                }

                AssetItem curAssetItem = new AssetItem(sb.ToString(), asize);

                assetList.Add(curAssetItem);

                // Both arrays are written at the same index, so dllModules and _dllList need a
                // slot for every Script entry; _dllList has MAX_MODULE_COUNT slots.
                if (type.name == "Script" && dllModules != null)
                {
                    string dllname = header.name;

                    dllModules[nModuleIndex] = dllname;

                    _dllList[nModuleIndex] = curAssetItem;

                    nModuleIndex++;
                }

                for (int k = 0; k < header.depCount; ++k)
                {
                    AssetHeaderFile.LoadDepHeader(stream, ref dep);

                    if (string.IsNullOrEmpty(dep.id))
                    {
                        Log.Write(LogLevel.ERROR, "check assetbundle depHeader error");
                        return;
                    }

                    string shareName = dep.id;

                    int nShareSize = dep.size;

                    if (!shareFileMap.ContainsKey(shareName))
                    {
                        sb.Remove(0, sb.Length);

                        sb.Append("Shared/");

                        sb.Append(shareName);

                        sb.Append(AssetExt);

                        AssetItem shareitem = new AssetItem(sb.ToString(), nShareSize);
						
						shareFileMap.Add(shareName, shareitem);

                        assetList.Add(shareitem);
                    }
                }
            }
        }
    }

    private void OnConfirmUpdate(GameObject go)
    {
        _confirmUpdate = true;
    }

    private void OnConfirmUpdateAsset(GameObject go)
    {
        if (!MobileUtil.IsWifi)
        {
            UIEventListener.VoidDelegate onOK = (m_go) =>
            {
                _confirmUpdateAsset = true;
            };

            UIEventListener.VoidDelegate onCancel = OnCancel;
			
			TinyUIManager.Instance.ShowMessageBox(onOK, onCancel, StringTable.STR_79);
        }
        else
        {
            _confirmUpdateAsset = true;
        }
    }

   /// <summary>
   /// Starts the package download after the user confirms. It zeroes the total size so the first
   /// loading callback sets it from the file length, counts one file, and queues an APK-type task
   /// under WebRoot/APK/ with checksum 0 and _minReadSize set to 2 MB.
   /// </summary>
   private void OnUpdateAPK(GameObject go)
	{
		uint checksum = 0;
					
		_updateTotalSize = 0;

        _updateTotalCount++;

        TinyUIManager.Instance.ShowLoadingUI(true);

        HttpTask task = new HttpTask(GetServerAssetPath(_currApkName, "APK"), _currApkName, checksum, EHttpFileType.HFT_APK);

        task._minReadSize = 2 * MB;

        HttpLoader.Instance.ResetThreadStartFlag();

        HttpLoader.Instance.Download(task, OnHttpLoadCallback);
		
		Thread.Sleep(2);
		
        TinyUIManager.Instance.SetLoadingProgress(0f, StringTable.STR_49);		
	}
	
    /// <summary>
    /// Cancelling either confirmation quits the application instead of continuing without the
    /// update.
    /// </summary>
    private void OnCancel(GameObject go)
    {	
		Application.Quit();	
    }

    private void OnExit(GameObject go)
    {		
		Application.Quit();	
    }
	
	private void OnResume(GameObject go)
	{
	}

    /// <summary>
    /// Called by HttpLoader for each progress event, with the result returned to the loader.
    /// Failures set eErrorLoad and _updateError and return false. Loading and completed events add
    /// the byte increment, in megabytes, to the downloaded size and recompute progress and speed. A
    /// missing-file event records the URL and returns false, and a timeout returns true with no
    /// change here.
    /// </summary>
    private bool OnHttpLoadCallback(ELoadState curState, string szUrl, string szPath, float fIncrement, float fReadSpeed, int nFilelength, uint checksum)
    {
        if (curState == ELoadState.HS_FAILURE)
        {
            _errorCode = EUpdateErrorCode.eErrorLoad;

            _updateError = true;
			
			if (nFilelength <= 0)
			{
				Log.WriteAsync("-----get file length failure: " + szUrl);
			}
			else if (fIncrement <= 0)
			{
				Log.WriteAsync("-----webclient open file failure: " + szUrl);
			}

            return false;
        }

        if (curState == ELoadState.HS_LOADING)
        {
            // Raises the total to the reported file length when that is larger, which sets the
            // total for the package download after OnUpdateAPK zeroes it. Example: a 50 MB file
            // sets the total to 50.
            if (_updateTotalSize <= nFilelength / (float)MB)
            {
                _updateTotalSize = nFilelength / (float)MB;
            }
            _downloadedSize += fIncrement / MB;
            _currProgress = _downloadedSize / _updateTotalSize;
            // Example: an increment of 20480 bytes gives a speed figure of 10 * 20480 / 1024 =
            // 200.
            _downloadSpeed = (10 * fIncrement / KB);
        }
        else if (curState == ELoadState.HS_COMPLETED)
        {
            _downloadedCount++;
            _downloadedSize += fIncrement / MB;
            _currProgress = _downloadedSize / _updateTotalSize;
            _downloadSpeed = (10 * fIncrement / KB);

            // When the last file completes, progress snaps to the total. A URL ending in the
            // package name clears _needUpdateAPK and anything else clears _needUpdateAsset, which
            // releases the waiting loop in CheckUpdate.
            if (_downloadedCount == _updateTotalCount)
            {
                _downloadedSize = _updateTotalSize;

                if (string.IsNullOrEmpty(_currApkName) || !szUrl.EndsWith(_currApkName))
                {
                    _needUpdateAsset = false;
                }
                else
                {
                    _needUpdateAPK = false;
                }
            }
			Log.Write(LogLevel.INFO, szUrl);
        }
        else if ((curState == ELoadState.HS_TIMEOUT) || (curState == ELoadState.HS_NOFILE))
        {
			if(curState == ELoadState.HS_NOFILE)
			{
				Log.WriteAsync("-----无效链接404文件: " + szUrl);
				
				_errorTips = StringTable.STR_96;
				_errorDownFileStr = szUrl;
				_errorCode = EUpdateErrorCode.eErrorNoFile;
				_updateError = true;
				
				return false;
			}
        }

        return true;
    }

    private void FileComple(List<AssetItem> downloadList, string path, AssetItem item, bool IsDel)
    {
        FileStream fs = File.Open(path, FileMode.Open);

        if (fs != null)
        {
            byte[] buf = new byte[fs.Length];

            fs.Read(buf, 0, (int)fs.Length);

            fs.Close();

            uint checksum = MobileUtil.GenCheckSum(buf);

            if (checksum != item._checksum)
            {
				Log.Write(LogLevel.INFO, "添加下载:" + path);
				
                downloadList.Add(item);

                if (IsDel)
                {
                    try
                    {
                        delFilePath.Add(path);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                }
            }
        }
    }
}
