/// <summary>
/// Declares the shared terms of an update flow: the step a run is in, the kind and code of an
/// error, the state and source kind of a load, the kind of file, and the callbacks that report a
/// state or a load's progress. eUpdateNone is 0 in EUpdateStatus but 1 in EUpdateError, so the two
/// must not be mixed by number.
/// </summary>
public enum EUpdateStatus
{
    eUpdateNone,
    eUpdateReady,
    eCheckNetState,
    eCheckAssetSite,
    eCheckVersionInfo,
    eCheckUpdateInfo,
    eUpdateAssets,
    eUpdateAPK,
    eUpdateFinish,
    eUpdateFailure,
}

public enum EUpdateError
{
    eUpdateSucc,
    eUpdateNone,
    eUpdateVersion,
    eUpdateNetStateFail,
    eUpdateAssetSite,
    eUpdateInfoFail,
    eUpdateAssetsFail,
    eUpdateChecksumError,
}

public enum EUpdateErrorCode
{
    eNone,
    eErrorParse,
    eErrorLoad,
    eErrorConfig,
    eErrorNet,
    eErrorNoFile,
    eErrorTimeout,
}

public delegate void UpdateStateCallback(EUpdateStatus state, int errorCode, string errorTips);

public enum ELoadState
{
    HS_SUCCESS,
    HS_FAILURE,
    HS_TIMEOUT,
    HS_NOFILE,
    HS_LOADING,
    HS_COMPLETED,
}

public enum EUrlType
{
    URL_STREAM,
    URL_HTTP,
    URL_LOCAL,
}

public enum EHttpFileType
{
    HFT_SIMPLE,
    HFT_APK,
}

public delegate bool HttpLoadEvent(ELoadState state, string url, string path, float increment, float speed, int fileLength, uint checksum);

public enum ESceneState
{
    eSceneIdle,
    eSceneLoaded,
}
