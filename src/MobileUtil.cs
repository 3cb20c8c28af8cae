/*
 * Static helpers for a Unity app on mobile and desktop. They build cached root paths for
 * persistent data and streaming assets, and read, write, size and delete files. They also convert,
 * checksum and decode byte arrays, and report device, network and screen-sleep state. All three
 * write methods prefix the relative path with DataPath and call EnsureFolder first, so callers
 * pass paths relative to that root. Decode depends on a lookup table that is filled on its first
 * call and then shared by every later call. The Android helpers reach the current activity through
 * Unity's Java bridge.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class MobileUtil
{
    /// <summary>
    /// Cached data root; empty means not yet computed, so the getter fills it on first read.
    /// Setting null or empty through the setter makes the next read rebuild the default.
    /// </summary>
    private static string _dataPath = string.Empty;

    public static string DataPath
    {
        get
        {
            if (!string.IsNullOrEmpty(_dataPath))
                return _dataPath;

            // The trailing slash lets callers append a relative path directly: "save/a.txt"
            // becomes persistentDataPath + "/Data/save/a.txt".
            _dataPath = Application.persistentDataPath + "/Data/";
            return _dataPath;
        }
        set { _dataPath = value; }
    }

    /// <summary>
    /// 获取StreamingAssets路径
    /// </summary>
    /// <value>The streaming assets.</value>
    private static string _streamingassets = null;
    public static string StreamingAssets
    {
        get
        {
            if (!string.IsNullOrEmpty(_streamingassets))
                return _streamingassets;

            string streamingassets = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                // On Android the assets sit inside the APK archive, so the URL uses the jar scheme
                // with "!/assets/" to address entries inside it.
                streamingassets = "jar:file://" + Application.dataPath + "!/assets/";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                streamingassets = "file://" + Application.dataPath + "/Raw/";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer ||
                     Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                streamingassets = "file:///" + Application.dataPath + "/StreamingAssets/";
            }

            _streamingassets = streamingassets;
            return _streamingassets;
        }
    }

    /// <summary>
    /// Keeps the path from the first "Assets" onward, so "C:/proj/Assets/UI/a.png" gives
    /// "Assets/UI/a.png". If "Assets" is absent, IndexOf returns -1 and Substring throws.
    /// </summary>
    public static string GetAssetPath(string strFilePath)
    {
        // [C#] 截取路径从Assets开始
        return strFilePath.Substring(strFilePath.IndexOf("Assets"));
    }

    public static string GetSubAssetPath(string strFilePath)
    {
        // [C#] 截取路径从Assets开始
        string str = "Assets";
        // Skips "Assets" plus one separator character, so "C:/proj/Assets/UI/a.png" gives
        // "UI/a.png".
        str = strFilePath.Substring(strFilePath.IndexOf(str) + str.Length + 1);
        return str;
    }

    #region Native Api

    public static uint GetAppUsedMem()
    {
        uint length = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }

        return length;
    }

    public static long GetAvailableSize(string path)
    {
        long length = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }

        return length;
    }

    public static long GetTotalSize(string path)
    {
        long length = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }

        return length;
    }

    #endregion

    /// <summary>
    /// 当前状态
    /// </summary>
    private static ESceneState _sceneSate = ESceneState.eSceneIdle;
    /// <summary>
    /// Process-wide scene state shared through this static property; the setter assigns only when
    /// the value differs.
    /// </summary>
    public static ESceneState SceneSate
    {
        get { return _sceneSate; }
        set
        {
            if (_sceneSate != value)
            {
                _sceneSate = value;
            }
        }
    }

    /// <summary>
    /// 获取网络支持状态
    /// </summary>
    public static bool NetAvailable
    {
        // True for any reachability other than NotReachable, so carrier data counts as available.
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    /// <summary>
    /// 获取是否是Wifi
    /// </summary>
    public static bool IsWifi
    {
        // Unity reports Wi-Fi and wired links as ReachableViaLocalAreaNetwork, so this is false on
        // carrier data.
        get { return (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork); }
    }


    public static void Vibrate()
    {
    }

    /// <summary>
    /// True keeps the screen on indefinitely; false hands the timeout back to the device setting.
    /// </summary>
    public static void NeverSleep(bool need)
    {
        if (need)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    /// <summary>
    /// Takes a file path and creates its parent directory, including any missing intermediate
    /// directories; the file itself is not created.
    /// </summary>
    public static void EnsureFolder(string path)
    {
        string dir = Path.GetDirectoryName(path);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }


    /// <summary>
    /// 从文件读字节
    /// </summary>
    public static byte[] ReadFile(string fileName)
    {
        // A missing file yields null rather than an exception, so callers must check for null.
        if (!File.Exists(fileName))
        {
            return null;
        }

        //打开文件
        FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
        BinaryReader br = new BinaryReader(fs);
        byte[] bytes;

        try
        {
            //一次性读取整个文件
            bytes = br.ReadBytes((int)fs.Length);
        }
        finally
        {
            // Closing in finally releases the file handle even when the read throws.
            br.Close();
            fs.Close();
            br = null;
            fs = null;
        }

        return bytes;
    }

    /// <summary>
    /// Returns the total size in KB of all files under path, recursing into subdirectories; a
    /// missing directory gives 0. Each file is truncated to whole KB before summing, so files of
    /// 1500 and 700 bytes count as 1 + 0 = 1.
    /// </summary>
    public static int GetAllFileSize(string path)
    {
        int iSize = 0;

        if (!Directory.Exists(path))
        {
            return 0;
        }

        DirectoryInfo direInfo = new DirectoryInfo(path);
        FileInfo[] roFiles = direInfo.GetFiles();
        for (int i = 0; i < roFiles.Length; i++)
        {
            iSize += Convert.ToInt32(roFiles[i].Length / 1024);
        }
        DirectoryInfo[] direSubs = direInfo.GetDirectories();
        if (direSubs.Length > 0)
        {
            for (int i = 0; i < direSubs.Length; i++)
            {
                iSize += GetAllFileSize(direSubs[i].FullName);
            }
        }
        return iSize;
    }

    public static void WriteStringFile(string relaPath, string content)
    {
        string dataPath = MobileUtil.DataPath + relaPath;
        EnsureFolder(dataPath);
        // OpenWrite keeps existing bytes, so SetLength(0) truncates first; otherwise a shorter
        // text would leave the old tail behind. Disposing the writer flushes buffered text before
        // the stream closes.
        FileStream fs = File.OpenWrite(dataPath);
        fs.SetLength(0);
        StreamWriter sw = new StreamWriter(fs);
        sw.Write(content);
        sw.Dispose();
        fs.Dispose();
    }

    public static void WriteStringFile(string relaPath, List<string> contentList)
    {
        string dataPath = MobileUtil.DataPath + relaPath;
        EnsureFolder(dataPath);
        FileStream fs = File.OpenWrite(dataPath);
        // Seeking to the end keeps earlier contents, so repeated calls accumulate lines; OpenWrite
        // creates the file if it is absent.
        fs.Seek(fs.Length, SeekOrigin.Begin);
        StreamWriter sw = new StreamWriter(fs);
        foreach (var content in contentList)
        {
            sw.WriteLine(content);
        }
        sw.Dispose();
        fs.Dispose();
    }

    public static void WriteByteFile(string relaPath, byte[] bytes)
    {
        string dataPath = MobileUtil.DataPath + relaPath;
        EnsureFolder(dataPath);
        FileStream fs = File.OpenWrite(dataPath);
        // Same truncate-then-write pattern as the string overload, for raw bytes.
        fs.SetLength(0);
        fs.Write(bytes, 0, bytes.Length);
        fs.Close();
        fs.Dispose();
    }

    #region 文件删除操作
    /// <summary>
    /// 删除目录下文件
    /// </summary>
    public static void DeleteFiles(string targetDir)
    {
        string[] files = Directory.GetFiles(targetDir);
        foreach (var file in files)
        {
            // Attributes are reset to Normal because File.Delete fails on read-only files. Only
            // files directly in targetDir are removed.
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }
    }
    /// <summary>
    /// 删除目录下文件
    /// </summary>
    public static void DeleteFiles(string targetDir, bool delSubDir)
    {
        string[] files = Directory.GetFiles(targetDir);
        foreach (var file in files)
        {
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        // Each subdirectory is emptied recursively before tDir.Delete(), which removes only empty
        // directories; targetDir itself is kept.
        if (delSubDir)
        {
            DirectoryInfo dir = new DirectoryInfo(targetDir);
            DirectoryInfo[] tDirs = dir.GetDirectories();
            foreach (DirectoryInfo tDir in tDirs)
            {
                DeleteFiles(tDir.FullName, true);

                tDir.Delete();
            }
        }
    }

    #endregion 

    public static byte[] StringToBytes(string s)
    {
        return Encoding.UTF8.GetBytes(s);
    }
    public static string BytesToString(byte[] b, int index, int count)
    {
        return Encoding.UTF8.GetString(b, index, count);
    }

    static uint sdbm_hash(uint hash, byte c)
    {
        // One sdbm step: hash * 65599 + c written as shifts (2^6 + 2^16 - 1 = 65599), wrapping
        // modulo 2^32 in unchecked uint arithmetic.
        return c + (hash << 6) + (hash << 16) - hash;
    }

    /// <summary>
    /// Folds every byte through sdbm starting from 0, and the mask clears the top bit so the result
    /// fits a non-negative int. An empty array gives 0. For bytes {1, 2}: hash becomes 1, then 2 +
    /// 65599 = 65601.
    /// </summary>
    public static uint GenCheckSum(byte[] content)
    {
        uint hash = 0;
        for (uint i = 0; i < content.Length; i++)
            hash = sdbm_hash(hash, content[i]);
        return hash & 0x7fffffff;
    }

    /// <summary>
    /// 计算文件 MD5
    /// </summary>
    public static string GenMD5(byte[] dataToHash)
    {
        // Produces 32 lowercase hex characters, padding each byte to two digits so that 0x0A
        // becomes "0a".
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

        byte[] result = md5.ComputeHash(dataToHash);
        string output = string.Empty;
        for (int i = 0; i < result.Length; i++)
        {
            output += System.Convert.ToString(result[i], 16).PadLeft(2, '0');
        }
        return output.PadLeft(32, '0');
    }

    /// <summary>
    /// 5 × 256 entries, filled at index round*256 + byte by prepare_check_table; Decode reads only
    /// the last slice, from 1024 up.
    /// </summary>
    static uint[] s_check_table = new uint[1280];
    static bool s_bInitCheckTable = false;

    /// <summary>
    /// Each entry joins two successive steps of a linear congruential generator: the low 16 bits of
    /// the first go to the upper half and the low 16 bits of the second to the lower half. The
    /// generator state carries across all 1280 entries, so the loop order fixes the table contents.
    /// </summary>
    static void prepare_check_table()
    {
        uint key = 0x100001;
        uint key2 = 0;
        uint result = 0;
        int i = 0;
        for (key2 = 0; key2 < 256; key2++)
        {
            result = key2;
            for (i = 0; i < 5; i++)
            {
                key = (key * 125 + 3) % 2796203;
                uint v1 = ((key & 0xFFFF) << 16);
                key = (key * 125 + 3) % 2796203;
                uint v2 = (key & 0xFFFF);
                s_check_table[result] = v1 | v2;
                result += 256;
            }
        }
        s_bInitCheckTable = true;
    }
    /// <summary>
    /// Returns a new array of the same length as data and throws on null. Whole 4-byte words are
    /// XORed with a stream derived from key and from the words already decoded; the trailing 1 to 3
    /// bytes are copied unchanged. For 10 bytes, len is 2 and iLen is 8, so two words are decoded
    /// and bytes 8 and 9 are copied. key is a value parameter, so the caller's value is unchanged.
    /// </summary>
    public static byte[] Decode(byte[] data, uint key)
    {
        if (data == null)
            throw new ArgumentNullException("data");
        if (!s_bInitCheckTable)
            prepare_check_table();
        int len = data.Length % 4;
        int iLen = data.Length - len;
        uint iCheck = 0xEEEEEEEE;
        byte[] output = new byte[data.Length];

        // 主部分(按整数解密)
        int iNewLen = 0;
        int end = iLen;
        uint temp;
        for (int i = 0; i < end; i += 4)
        {
            temp = BitConverter.ToUInt32(data, i);
            // The low byte of the current key selects an entry from the table slice at 1024 to
            // 1279.
            iCheck += s_check_table[1024 + (key & 0xff)];
            temp ^= key + iCheck;
            key = ((~key) << 21) + 286331153 | (key >> 11);
            // iCheck absorbs the decoded word, so one wrong word alters every later word in the
            // output.
            iCheck = temp + iCheck + (iCheck << 5) + 3;

            if ((iNewLen + 4) <= end)
            {
                // Writes temp in the same byte order that BitConverter.ToUInt32 used to read it,
                // so a word's byte layout round-trips on either endianness.
                if (BitConverter.IsLittleEndian)
                {
                    output[iNewLen++] = (byte)(temp >> 0);
                    output[iNewLen++] = (byte)(temp >> 8);
                    output[iNewLen++] = (byte)(temp >> 16);
                    output[iNewLen++] = (byte)(temp >> 24);
                }
                else
                {
                    output[iNewLen++] = (byte)(temp >> 24);
                    output[iNewLen++] = (byte)(temp >> 16);
                    output[iNewLen++] = (byte)(temp >> 8);
                    output[iNewLen++] = (byte)(temp >> 0);
                }
            }
        }

        //尾部分
        if (len > 0)
            System.Buffer.BlockCopy(data, iLen, output, iLen, len);
        return output.ToArray();
    }
    #region utils
    /// <summary>
    /// Builds a multi-line diagnostic text of platform, paths, frame rate, screen size, encoding
    /// and hardware, including the device identifier.
    /// </summary>
    public static string MobileInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("DumpApplication\n");
        sb.AppendFormat("  platform: {0}\n", Application.platform);
        sb.AppendFormat("  dataPath: {0}\n", Application.dataPath);
        sb.AppendFormat("  persistentDataPath: {0}\n", Application.persistentDataPath);
        sb.AppendFormat("  temporaryCachePath: {0}\n", Application.temporaryCachePath);
        sb.AppendFormat("  targetFrameRate: {0}\n", Application.targetFrameRate);
        sb.AppendFormat("  screen aspect: {0}-{1}\n", Screen.width, Screen.height);
        sb.AppendFormat("  encoding: {0}\n", Encoding.Default.EncodingName);
        sb.AppendFormat("  CPU核数 : {0}\n", SystemInfo.processorCount);
        sb.AppendFormat("  CPU型号 : {0}\n", SystemInfo.processorType);
        sb.AppendFormat("  设备ID  : {0}\n", SystemInfo.deviceUniqueIdentifier);
        sb.AppendFormat("  操作系统: {0}\n", SystemInfo.operatingSystem);
        sb.AppendFormat("  内存容量: {0}\n", SystemInfo.systemMemorySize);
        sb.AppendFormat("  显存容量: {0}\n", SystemInfo.graphicsMemorySize);
        sb.AppendFormat("  显卡设备: {0}\n", SystemInfo.graphicsDeviceName);
        return sb.ToString();
    }
    #endregion

    #region Android
    /// <summary>
    /// Invokes a method by name on the current Unity Android activity, returning at once in the
    /// editor.
    /// </summary>
    public static void CallAndroidJava(string methodName, params object[] args)
    {
        if (Application.isEditor)
        {
            return;
        }

        Log.Write(LogLevel.INFO, "CallAndroidJava", methodName);
        AndroidJavaObject jo = GetCurrentActivity();
        jo.Call(methodName, args);
    }

    public static AndroidJavaObject GetCurrentActivity()
    {
        // Gets the activity from the static currentActivity field of Unity's player class.
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        return activity;
    }
    #endregion
}
