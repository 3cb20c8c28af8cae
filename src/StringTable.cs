/// <summary>
/// Fixed user-facing English texts for the update, network, loading and message-box flow. They are
/// static readonly fields rather than const, so each value is read from this class at run time
/// instead of being copied into referencing code when it compiles. TMessageBox uses STR_4 and STR_5
/// as default button captions, and TLoadingUI uses STR_47 as the progress prefix. Several are
/// composite format strings that callers must pass through string.Format: STR_7 takes two values,
/// STR_48 takes downloaded size, total size and speed, and STR_77 takes one size. In STR_48, {0:F1}
/// prints one decimal, so 12.34 shows as "12.3", and {2:F2} prints two.
/// </summary>
public class StringTable
{

    //-------------------开头的是TMessageBox里面会用到到的--------------------//
    //[确认]按钮的名称<br>TMessageBox里面会用到到
    public static readonly string STR_4 = "Comfirm";
    //[取消]按钮的名称<br>TMessageBox里面会用到到
    public static readonly string STR_5 = "Cancel";
    //提示正在检测网络环境，请稍后。。。<br>要有...
    public static readonly string STR_6 = "Detecting network environment, pleaes wait a moment...";
    //提示正在检测网络环境，请稍后。。。<br>服务器列表里面会用到到
    public static readonly string STR_7 = "Detecting network({0}/{1})";
    //解析资源服务器域名失败，请稍后重试
    public static readonly string STR_8 = "Parsing resource service domain failed, please try again later";
    //网络不通，请检查网络
    public static readonly string STR_9 = "Unable to connect to resource service, please try again later";
    //资源下载脚本执行失败
    public static readonly string STR_10 = "Resource server script failed to run";
    //网络错误，请尝试检查网络。<br>TMessageBox里面会用到到
    public static readonly string STR_13 = "Network error, please check your network！";
    //更新下载完毕，重启程序<br>TMessageBox里面会用到到
    public static readonly string STR_17 = "Update download is complete and going to install a new version！";
    //更新文件计算完成，正在请求版本信息。。。
    public static readonly string STR_21 = "Connecting the resource service";
    //会话有误，请重新连接。<br>TMessageBox里面会用到到
    public static readonly string STR_26 = "Game session is off, please check your network！";
    //有新的版本，是否更新到最新<br>TMessageBox里面会用到到
    public static readonly string STR_39 = "Find new version, do you want to update？";
    //更新错误，游戏重新启动。<br>TMessageBox里面会用到到
    public static readonly string STR_40 = "Update error, game is about to close!！";
    //更新中...<br>要有...
    public static readonly string STR_47 = "Updating...";
    //100.0/1191.22(KB),100KB/S
    public static readonly string STR_48 = "Downloading:{0:F1} MB,   Size:{1:F1} MB,   Speed:{2:F2} KB/s ";
    //正在下载更新...
    public static readonly string STR_49 = "Downloading update...";
    //正在本地校验更新。。。<br>要有...
    public static readonly string STR_56 = "Local verification...";
    //正在网络校验更新。。。
    public static readonly string STR_57 = "Network verification...";
    //正在校验更新文件。。。
    public static readonly string STR_60 = "Verifing the update file...";
    //正在校验服务器版本信息。。。
    public static readonly string STR_61 = "Verifing server version...";
    //确定要关闭程序？
    public static readonly string STR_72 = "Update is in progress, are your sure to close？";
    //发现新版本(下载大小{0:F1} MB)\n是否现在更新？
    public static readonly string STR_77 = "Find new version(下载大小{0:F1} MB)\n Download？";
    //您当前手机所在网络不是WIFI环境，是否确定下载？
    public static readonly string STR_79 = "You are not under WIFI environment. Are you sure to download with mobile data？";
    //检测网络环境...
    public static readonly string STR_80 = "Detecting the network...";
    //更新文件失败，请稍后重试！<br>TMessageBox里面会用到到
    public static readonly string STR_82 = "Fail to update files, please try again later";
    //找不到配置表，更新失败
    public static readonly string STR_83 = "Fail to read configuration file ！";
    //读取当前版本信息失败，更新失败 <br>TMessageBox里面会用到到
    public static readonly string STR_84 = "Fail to get current version information！";
    //本地ModuleList解析失败，更新失败 <br>TMessageBox里面会用到到
    public static readonly string STR_85 = "Fail to read local version list,unable to update！";
    //服务器ModuleList解析失败，更新失败 <br>TMessageBox里面会用到到
    public static readonly string STR_86 = "Fail to read Server version list,unable to update！";
    //您没有选择更新，游戏即将关闭。
    public static readonly string STR_87 = "You have canceled the update. The game is about to close！";
    //网络错误，请稍后重试  <br>TMessageBox里面会用到到
    public static readonly string STR_90 = "Network error, please try again later！";
    //连接超时,请重新登录
    public static readonly string STR_92 = "Connection timeout, please log in again！";
    //连接服务器失败，请重新选择服务器！ <br>TMessageBox里面会用到到
    public static readonly string STR_93 = "Unable to connect the server, please reselect server!！";
    //无法访问资源服务器
    public static readonly string STR_94 = "Unable to access the resource server";
    //下载资源文件出错
    public static readonly string STR_96 = "Error downloading resource file";
    //无法访问资源服务器
    public static readonly string STR_97 = "Error connecting resource server";


    /// <summary>
    /// Plain text with no placeholders, so it can be shown without formatting.
    /// </summary>
    public static readonly string STR_98 = "Package configuration file error:field of U8_AUTH_URL is empty";

    /// <summary>
    /// Plain text with no placeholders, shown as is like STR_98.
    /// </summary>
    public static readonly string STR_99 = "Package configuration file error:field of newgame_spidis empty";

    /// <summary>
    /// Plain text with no placeholders, shown as is.
    /// </summary>
    public static readonly string STR_100 = "Game version is too low,please download the new version!";


}
