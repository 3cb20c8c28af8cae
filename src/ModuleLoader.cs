/*
 * Attaches game logic components to this GameObject, either from assemblies stored in downloaded
 * asset bundles or from the built-in "Main" assembly. Load chooses between the two by GameEntry's
 * HotUpdate flag. The hot path runs as a coroutine that, for each non-empty module name, loads a
 * bundle, takes its main TextAsset bytes and loads them as an assembly, decoding them first when
 * GameEntry supplies a CheckSum. For module "Main", LogicApp is added here, XWeUIRoot on child
 * WeUIRoot and HUDRoot on WeUIRoot/HUDRoot, and _loadModule records success. If no bundle loads or
 * that flag stays false, the built-in path runs instead.
 */
using System;
using System.Reflection;
using System.Collections;
using UnityEngine;

public class ModuleLoader : MonoBehaviour
{
    protected string _url;
    protected float _version = 0;
    protected string[] _dllModules;


    /// <summary>
    /// Resolves scriptName as a full type name in the executing assembly only. It logs an error and
    /// returns null when the type is missing.
    /// </summary>
    public static Component AddComponent(GameObject obj, string scriptName)
    {
        Type tp = Assembly.GetExecutingAssembly().GetType(scriptName);
        if (tp != null)
        {
            return obj.AddComponent(tp);
        }
        else
        {
            Log.Write(LogLevel.ERROR, "no compent: " + scriptName);
        }

        return null;
    }
    #region 别人调用，subgame的入口函数
    /// <summary>
    /// Stores dllModules for the coroutine; version is stored only in hot-update mode.
    /// </summary>
    public void Load(string[] dllModules, float version = 1)
    {
        _dllModules = dllModules;
        if (GameEntry.Instance().HotUpdate)
        {
            // 热更
            _version = version;
            StartCoroutine(Loading());
        }
        else
        {
            // 默认
            OnDefault();
        }
    }

    #endregion

    #region 热更启动方式 + 使用WWW + bundle
    private static readonly string AssetExt = ".asset";

    protected IEnumerator Loading()
    {
        // An empty list ends the coroutine before the fallback check, so neither path attaches
        // components.
        if (_dllModules.Length < 1)
        {
            yield break;
        }

        bool allFailure = true;
        bool hasError = false;

        for (var i = 0; i < _dllModules.Length; i++)
        {
            if (string.IsNullOrEmpty(_dllModules[i])) continue;

            // The bundle name comes from the array index, not the module name: entry 2 loads
            // "Script_2.asset" from the "Script" folder, and empty entries still use up their
            // index.
            string sName = "Script_" + i.ToString();
            _url = UpdateManager.Instance.GetLocalAssetPath(sName + AssetExt, "Script");
            WWW www = new WWW(_url);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Log.Write(LogLevel.ERROR, "can't load dll: {0}", _url);
                Log.Write(LogLevel.ERROR, "error = " + www.error);
                www.Dispose();
				www = null;
				hasError = true;
            }
            else
            {
                //请求目标AB资源
				AssetBundle dllAB = www.assetBundle;
				TextAsset txtAsset = dllAB.mainAsset as TextAsset;
				// Turns false as soon as one bundle loads, even if its assembly attaches nothing.
				allFailure = false;
				OnHotUpdate(txtAsset, _dllModules[i]);
                //释放dll的ab资源(闪烁)
                dllAB.Unload(true);
                www.Dispose();
				www = null;
				dllAB = null;
            }
        }

        // Also when the main module's bundle loaded but its components could not be attached.
        if (allFailure || !_loadModule)
        {
            OnDefault();
        }
        else if (hasError)
        {
            Log.Write(LogLevel.ERROR, "load dll failure !!!");
        }
        yield break;
    }

    /// <summary>
    /// Only the "Main" module attaches components; any other module is just loaded into the domain
    /// and reports true.
    /// </summary>
    private bool OnHotUpdate(TextAsset txtAsset, string moduleName)
    {
        Log.Write(LogLevel.INFO, "OnHotUpdate: {0}", moduleName);

        Assembly assembly = null;
	    byte[] bytes = txtAsset.bytes;
        // After the cast, any nonzero CheckSum, including a negative one, is greater than 0 and
        // triggers decoding; 0 loads the bytes as they are.
        uint checkSum = (uint)GameEntry.Instance().CheckSum;

        if (checkSum > 0)
        {
            byte[] checkByte = MobileUtil.Decode(bytes, checkSum);
            assembly = Assembly.Load(checkByte);
            checkByte = null;
        }
        else
        {
            assembly = Assembly.Load(bytes);
        }

        if (assembly == null)
        {
            return false;
        }

        if (moduleName == "Main")
        {
            // 挂组件
            Type tp = assembly.GetType("LogicApp");
            if (tp != null)
            {
                this.gameObject.AddComponent(tp);
                GameObject uiRootObj = this.gameObject.transform.FindChild("WeUIRoot").gameObject;
                tp = assembly.GetType("XWeUIRoot");
                if (uiRootObj == null || tp == null)
                {
                    return false;
                }

                uiRootObj.AddComponent(tp);

                // HUDRoot
                GameObject hudRootObj = this.gameObject.transform.FindChild("WeUIRoot/HUDRoot").gameObject;

                tp = assembly.GetType("HUDRoot");
                if (hudRootObj == null || tp == null)
                {
                    return false;
                }

                hudRootObj.AddComponent(tp);


                // Set only after all three components are attached; Loading reads it to decide on
                // the fallback.
                _loadModule = true;
                return true;
            }
            Log.Write(LogLevel.ERROR, "can't find LogicApp script in dll file.");
            return false;
        }
        return true;
    }

    private void OnExit(GameObject go)
    {
        Application.Quit();
    }

    #endregion

    #region 使用默认方式
    /// <summary>
    /// Shared by both paths: true once LogicApp, XWeUIRoot and HUDRoot are all attached.
    /// </summary>
    private bool _loadModule;

    /// <summary>
    /// Loads the assembly named "Main" by name and attaches the same three components as the hot
    /// path. It stops at the first missing piece and records in findDeep how many were attached (0
    /// to 3) for the error log.
    /// </summary>
    private void OnDefault()
    {
        string moduleName = "Main";
        Log.Write(LogLevel.INFO, "OnDefault: {0}", moduleName);

        Assembly assembly = Assembly.Load(moduleName);
        int findDeep = 0;
        // 挂组件
        Type tp = assembly.GetType("LogicApp");
        if (tp != null)
        {
            this.gameObject.AddComponent(tp);
            findDeep++;
            GameObject uiRootObj = this.gameObject.transform.FindChild("WeUIRoot").gameObject;
            tp = assembly.GetType("XWeUIRoot");
            if (uiRootObj != null && tp != null)
            {
                uiRootObj.AddComponent(tp);
                findDeep++;

                // HUDRoot
                GameObject hudRootObj = this.gameObject.transform.FindChild("WeUIRoot/HUDRoot").gameObject;

                tp = assembly.GetType("HUDRoot");
                if (hudRootObj != null && tp != null)
                {
                    hudRootObj.AddComponent(tp);
                    findDeep++;
                    _loadModule = true;
                }
            }
        }

        if (!_loadModule)
        {
            Log.Write(LogLevel.ERROR, "can't find script in dll file.{0}", findDeep);
            return;
        }
        Log.Write(LogLevel.INFO, "dll module load ok.");
    }
    #endregion
}
