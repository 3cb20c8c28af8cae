/*
 * Collects log lines. Outside the editor it writes them on a thread-pool thread to a text file
 * named by date under persistentDataPath/logs; in the editor it sends them to the Unity console.
 * DoLog formats each line into a pooled StringBuilder and queues it under the data lock. Once
 * MAX_TEMP_LOG lines are waiting, or a CRITICAL line arrives, DoLog queues Logging, which copies
 * the batch out and writes it under the io lock. Init runs lazily on the first log call, and Close
 * drains the remaining lines and stops all later logging.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;

/// <summary>
/// Outside the editor DoLog drops DEBUG and WARN lines; in the editor each level maps to its own
/// console call.
/// </summary>
public enum LogLevel : int
{
    ERROR = 1,
    WARN = 2,
    INFO = 3,
    DEBUG = 5,
    CRITICAL = 0,
};

public static class Log
{
    /// <summary>
    /// Batch size that triggers a file write, and the starting capacity of the queues and the copy
    /// array.
    /// </summary>
    public static int MAX_TEMP_LOG = 20;

    /// <summary>
    /// Builders that have already been written to the file, handed back to DoLog for reuse.
    /// </summary>
    private static Queue<StringBuilder> m_freeList = new Queue<StringBuilder>(MAX_TEMP_LOG);
    /// <summary>
    /// Formatted lines waiting for the next Logging batch. Guarded by m_dataObj.
    /// </summary>
    private static Queue<StringBuilder> m_waitWriteList = new Queue<StringBuilder>(MAX_TEMP_LOG);

    /// <summary>
    /// True while a Logging call runs, so DoLog does not queue another one. It is volatile because
    /// the pool thread writes it.
    /// </summary>
    private static volatile bool m_isWritingFile = false;

    //for data queue
    static StringBuilder[] m_processQueue = new StringBuilder[MAX_TEMP_LOG];
    //for data object
    static object m_dataObj = new object();
    //for io object
    static object m_ioObj = new object();
    //current data queue length
    static int DataQueueCount = 0;

    static List<string> mTempLog = new List<string>();
    static StreamWriter _sw = null;
    private static volatile bool _init = false;

    private static bool _isEditor = false;
    private static volatile bool _hasStop = false;

    public static string ObjectToString(object obj)
    {
        return obj.ToString();
    }

    public static void WriteAsync(string str)
    {
        DoLog(LogLevel.INFO, str);
    }

    public static List<string> GetTempLog()
    {
        return mTempLog;
    }

    public static void Assert(bool condition, string info)
    {
        if (condition)
        {
            return;
        }
        DoLog(LogLevel.INFO, info);
    }

    public static void Write(string format, params object[] args)
    {
        DoLog(LogLevel.DEBUG, string.Format(format, args));
    }

    public static void Write(LogLevel level, string format, params object[] args)
    {
        DoLog(level, string.Format(format, args));
    }

    public static void Write(LogLevel level, object message)
    {
        DoLog(level, message);
    }

    public static void Write(object message)
    {
        DoLog(LogLevel.DEBUG, message);
    }

    /// <summary>
    /// _isEditor is set before the _init check, so it is refreshed on every call. Only outside the
    /// editor is a file opened, and it is appended to rather than truncated.
    /// </summary>
    public static void Init()
    {
        _isEditor = UnityEngine.Application.isEditor;
        if (_init)
        {
            return;
        }

        if (!_isEditor && _sw == null)
        {
            string path = UnityEngine.Application.persistentDataPath + "/logs/";
            string strFileTag = DateTime.Now.ToString("yyyy-MM-dd");
            EnsureDirectory(path);
            _sw = File.AppendText(path + strFileTag + ".txt");
        }

        _init = true;
    }

    private static void EnsureDirectory(string dir)
    {
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        if (!Directory.Exists(dir))
        {
            throw new Exception("[FAIL] EnsureDirectory : " + dir);
        }
    }

    /// <summary>
    /// _hasStop is set first, so DoLog drops every later line, even when no file was ever opened.
    /// </summary>
    public static void Close()
    {
        _hasStop = true;

        if (_sw != null)
        {
            // Takes the io lock so no pool write runs while the remaining lines are flushed and
            // the writer closed, and the data lock so no line is queued while they are drained.
            System.Threading.Monitor.Enter(m_ioObj);
            System.Threading.Monitor.Enter(m_dataObj);
            try
            {
                while (m_waitWriteList.Count > 0)
                {
                    StringBuilder data = m_waitWriteList.Dequeue();
                    _sw.WriteLine(data.ToString());
                }
                _sw.Close();
                _sw.Dispose();
                _sw = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_dataObj);
                System.Threading.Monitor.Exit(m_ioObj);
            }

            // Both queues are emptied afterwards, which also drops the pooled builders.
            System.Threading.Monitor.Enter(m_dataObj);
            try
            {
                m_freeList.Clear();
                m_waitWriteList.Clear();
            }
            finally
            {
                System.Threading.Monitor.Exit(m_dataObj);
            }
        }
    }

    /// <summary>
    /// Any value outside the five named levels prints as ---.
    /// </summary>
    private static string LevelToString(LogLevel level)
    {
        switch (level)
        {
            case LogLevel.ERROR:
                return "Error";
            case LogLevel.WARN:
                return "Warn";
            case LogLevel.INFO:
                return "Info";
            case LogLevel.DEBUG:
                return "Debug";
            case LogLevel.CRITICAL:
                return "Critical";
            default:
                return "---";
        }
    }

    /// <summary>
    /// Logs the outer exception's message together with the stack trace of its innermost cause. It
    /// uses CRITICAL, so on devices it triggers an immediate file write.
    /// </summary>
    public static void Except(System.Exception ex, object message = null)
    {
        var inner = ex;
        while (inner.InnerException != null)
        {
            inner = inner.InnerException;
        }
        DoLog(LogLevel.CRITICAL, " [EXCEPT]: " + (message == null ? string.Empty : message + "\n") + ex.Message + inner.StackTrace);
    }

    private static string GetStacksInfo()
    {
        StringBuilder sb = new StringBuilder();
        System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace();
        System.Diagnostics.StackFrame[] frames = t.GetFrames();
        //skip DoLog and Log.Error 
        for (int i = 2; i < frames.Length; ++i)
        {
            sb.AppendLine(frames[i].ToString());
        }
        return sb.ToString();
    }

    private static void DoLog(LogLevel level, object message)
    {
        if (message == null)
        {
            return;
        }

        if (_hasStop)
        {
            return;
        }

        if (!_init)
        {
            Init();
        }

        if (!_isEditor)
        {
            if (level == LogLevel.DEBUG || level == LogLevel.WARN)
            {
                return;
            }

            StringBuilder content = null;

            System.Threading.Monitor.Enter(m_dataObj);
            try
            {
                if (m_freeList.Count > 0)
                {
                    content = m_freeList.Dequeue();
                }
                else
                {
                    content = new StringBuilder();
                }
                // Clears the reused builder before adding the timestamp. Time parts are not
                // zero-padded, so 9:05:03.042 at INFO gives [9:5:3:42][Info]:.
                content.Remove(0, content.Length);
                DateTime now = DateTime.Now;
                content.AppendFormat("[{0}:{1}:{2}:{3}][{4}]:", now.Hour, now.Minute, now.Second, now.Millisecond, LevelToString(level));
                content.Append(message);
                m_waitWriteList.Enqueue(content);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_dataObj);
            }

            // While a write is running, nothing is queued, and the new lines wait for the next
            // batch-size or CRITICAL trigger.
            if (m_waitWriteList.Count >= MAX_TEMP_LOG || level == LogLevel.CRITICAL)
            {
                if (!m_isWritingFile)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(Logging, null);
                }
            }
        }
        else
        {
            switch (level)
            {
                case LogLevel.ERROR:
                    UnityEngine.Debug.LogError(message);
                    break;
                case LogLevel.WARN:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                case LogLevel.INFO:
                    UnityEngine.Debug.Log(message);
                    break;
                case LogLevel.DEBUG:
                    UnityEngine.Debug.Log(message);
                    break;
                case LogLevel.CRITICAL:
                    UnityEngine.Debug.LogError(message);
                    break;
            }
        }
    }

    /// <summary>
    /// Runs on a pool thread queued by DoLog; its argument is ignored.
    /// </summary>
    static void Logging(object nullArgs)
    {
        // Set on the pool thread, not before queuing, so two batches can be queued close together;
        // the io lock keeps them apart from the copy until their builders are back on the free list.
        m_isWritingFile = true;
        System.Threading.Monitor.Enter(m_ioObj);
        System.Threading.Monitor.Enter(m_dataObj);
        try
        {
            if (m_waitWriteList.Count > m_processQueue.Length)
            {
                m_processQueue = new StringBuilder[m_waitWriteList.Count];
            }

            // Copies the pending lines under the data lock, so new logging only waits for this
            // copy, not for the file write.
            m_waitWriteList.CopyTo(m_processQueue, 0);
            DataQueueCount = m_waitWriteList.Count;

            m_waitWriteList.Clear();
        }
        finally
        {
            System.Threading.Monitor.Exit(m_dataObj);
        }

        try
        {
            // A batch queued just before Close finds the writer gone: Close wrote the waiting lines.
            if (_sw == null)
            {
                return;
            }
            for (int i = 0; i < DataQueueCount; ++i)
            {
                _sw.WriteLine(m_processQueue[i]);
            }
            _sw.Flush();

            // Only written builders go back to the free list, so DoLog never reuses one being written.
            System.Threading.Monitor.Enter(m_dataObj);
            try
            {
                for (int i = 0; i < DataQueueCount; ++i)
                {
                    m_freeList.Enqueue(m_processQueue[i]);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_dataObj);
            }
        }
        finally
        {
            System.Threading.Monitor.Exit(m_ioObj);
        }

        m_isWritingFile = false;
    }
}
