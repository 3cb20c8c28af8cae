/*
 * Moves files between local storage under MobileUtil.DataPath and HTTP endpoints on thread-pool
 * threads, with small helpers for URLs, cookies and form parameters. The public Download and
 * Upload methods queue a worker and return at once. The worker sets the volatile flags and calls
 * _DoDownload, _DoHttpDownload or _DoUpload, which report HS_LOADING progress about every 500 ms
 * and a final state through the HttpLoadEvent callback. Both download paths first reuse a file
 * already at the save path when its checksum matches the task, and delete it otherwise. Stop sets
 * a flag that every worker checks before and during transfers, and one cookie container is shared
 * by the GET and POST helpers.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

public class HttpLoader
{
    /// <summary>
    /// Number of response attempts _DoHttpDownload makes for one task before it reports HS_FAILURE.
    /// </summary>
    private const int MaxTryTimes = 3;
    /// <summary>
    /// Written by Stop and read by worker threads, hence volatile. No shown member clears it again,
    /// so once it is set, _DoDownload, _DoHttpDownload and _DoUpload return HS_TIMEOUT at their
    /// first check, and the queue loop ends before its next task.
    /// </summary>
    private volatile bool _shouldStop = false;
    /// <summary>
    /// True while a worker is running a task or a queue; it is set and cleared inside the queued
    /// delegates.
    /// </summary>
    public volatile bool _working = false;
    /// <summary>
    /// Set by the worker and, in some paths, by the calling thread; only ResetThreadStartFlag
    /// clears it, so a caller resets it before starting work and then polls ThreadHasStart.
    /// </summary>
    public volatile bool _workThreadHasStart = false;
    /// <summary>
    /// Holds the task most recently picked up by a download worker, and stays in place after that
    /// task finishes.
    /// </summary>
    private HttpTask _currTask;
    /// <summary>
    /// Shared by _DoGet and _DoPost, so cookies added through AddCookie or set by earlier responses
    /// go with later requests.
    /// </summary>
    private CookieContainer _cookie = new CookieContainer();

    static HttpLoader s_instance = null;
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static HttpLoader Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new HttpLoader();
            return s_instance;
        }
    }

    public HttpTask CurrTask { get { return _currTask; } }

    public bool Working { get { return _working; } }

    public bool ThreadHasStart()
    {
        return this._workThreadHasStart;
    }

    public void ResetThreadStartFlag()
    {
        this._workThreadHasStart = false;
    }

    /// <summary>
    /// Only requests a stop. A worker notices it at its next check, which during a transfer comes
    /// before each read, so this call returns before the transfer ends.
    /// </summary>
    public void Stop()
    {
        _shouldStop = true;
    }

    public EUrlType GetUrlType(string szUrl)
    {
        if (szUrl[0] == 'f' && szUrl[1] == 'i'
            && szUrl[2] == 'l' && szUrl[3] == 'e')
        {
            return EUrlType.URL_STREAM;
        }
        else if (szUrl[0] == 'h' && szUrl[1] == 't'
            && szUrl[2] == 't' && szUrl[3] == 'p')
        {
            return EUrlType.URL_HTTP;
        }
        else
        {
            return EUrlType.URL_LOCAL;
        }
    }

    /// <summary>
    /// Runs a whole queue on one thread-pool worker and returns right after queuing. The returned
    /// state is therefore HS_SUCCESS unless queuing itself threw, and per-task results arrive only
    /// through onCallback.
    /// </summary>
    public ELoadState Download(Queue<HttpTask> workQueue, HttpLoadEvent onCallback)
    {
        ELoadState curState = ELoadState.HS_SUCCESS;
        // An empty queue starts no worker, so the flags are not touched.
        if (workQueue.Count <= 0)
        {
            return curState;
        }
        try
        {
            HttpLoader.RunAsync(delegate
            {
                Log.Write(LogLevel.INFO, "-----http download thread startup.");
                _working = true;
                _workThreadHasStart = true;
                // Marks when the loop last yielded; see the sleep below.
                int sleepLoopCount = Environment.TickCount;
                do
                {
                    if (_shouldStop)
                    {
                        break;
                    }
                    // The queue is drained from this worker thread while the loop runs.
                    HttpTask task = workQueue.Dequeue();
                    curState = _DoHttpDownload(task, onCallback);
                    // A missing file ends processing of the entire queue and leaves the remaining
                    // tasks in it.
                    if (curState == ELoadState.HS_NOFILE)
                    {
                        Log.Write(LogLevel.INFO, "file not exist" + task._url);
                        break;
                    }
                    // HS_TIMEOUT tasks go to the back of the queue and are retried after the
                    // others. After Stop, the check at the top of the loop ends the loop before
                    // the retry.
                    if (curState == ELoadState.HS_TIMEOUT)
                    {
                        workQueue.Enqueue(task);
                    }
                    // After more than 10 seconds of continuous looping, the worker sleeps 2 ms and
                    // then measures the next 10 seconds from now.
                    if (Environment.TickCount - sleepLoopCount > 10000)
                    {
                        Thread.Sleep(2);
                        sleepLoopCount = Environment.TickCount;
                    }
                } while (workQueue.Count > 0);
                Log.Write(LogLevel.INFO, "-----http download thread stop, curState =" + curState);
                _working = false;
            });

        }
        catch (Exception ex)
        {
            // Reached only if queuing the work throws; errors inside the worker are not caught
            // here.
            curState = ELoadState.HS_FAILURE;
            _working = false;
            Log.Write(LogLevel.ERROR, ex.Message);
        }
        finally
        {
            // Runs on the calling thread right after queuing, so it can happen before the worker
            // sets the same flag; _working is left to the worker.
            _workThreadHasStart = true;
        }

        return curState;
    }

    /// <summary>
    /// Queues one task through _DoDownload and returns without waiting, so the result is HS_SUCCESS
    /// unless queuing threw. A null task also returns HS_SUCCESS, with no callback.
    /// </summary>
    public ELoadState Download(HttpTask task, HttpLoadEvent onCallback)
    {
        ELoadState curState = ELoadState.HS_SUCCESS;
        if (task == null)
        {
            return curState;
        }

        try
        {
            HttpLoader.RunAsync(delegate
            {
                _working = true;
                _workThreadHasStart = true;
                // This assignment happens later on the worker thread, after the method has already
                // returned its value.
                curState = _DoDownload(task, onCallback);
                _working = false;
            });
        }
        catch (Exception ex)
        {
            curState = ELoadState.HS_FAILURE;
            // Set so that a caller polling ThreadHasStart stops waiting even though no worker will
            // run.
            _workThreadHasStart = true;
            Log.Write(LogLevel.ERROR, ex.Message);
        }

        return curState;
    }

    /// <summary>
    /// Queues _DoUpload on a worker and returns without waiting; unlike Download, a failure to
    /// queue leaves _workThreadHasStart as it was.
    /// </summary>
    public ELoadState Upload(HttpTask task, HttpLoadEvent onCallback)
    {
        ELoadState curState = ELoadState.HS_SUCCESS;
        if (task == null)
        {
            return curState;
        }

        try
        {
            HttpLoader.RunAsync(delegate
            {
                _working = true;
                _workThreadHasStart = true;
                curState = _DoUpload(task, onCallback);
                _working = false;
            });
        }
        catch (Exception ex)
        {
            curState = ELoadState.HS_FAILURE;
            Log.Write(LogLevel.ERROR, ex.Message);
        }

        return curState;
    }

    /// <summary>
    /// Chooses the Cookie constructor by which optional parts are given. With no path and no domain
    /// it uses name and value only, a path alone adds the path, and any domain uses all four
    /// arguments, even with an empty path.
    /// </summary>
    public void AddCookie(string key, string value, string path = "", string domain = "")
    {
        if (path == string.Empty && domain == string.Empty)
        {
            _cookie.Add(new Cookie(key, value));
        }
        else if (domain == string.Empty)
        {
            _cookie.Add(new Cookie(key, value, path));
        }
        else
        {
            _cookie.Add(new Cookie(key, value, path, domain));
        }
    }

    /// <summary>
    /// Sends a request to the URL and returns its Content-Length as an int. A response without that
    /// header gives -1, and request failures reach the caller as WebException.
    /// </summary>
    public int GetFileLength(string szUrl)
    {
        WebRequest request = WebRequest.Create(szUrl);
        WebResponse response = request.GetResponse();
        // Read before Close: the response object is disposed once closed.
        int length = (int)response.ContentLength;
        response.Close();

        return length;
    }

    /// <summary>
    /// Returns the text after the last '/', so "res/ui/a.png" gives "a.png" and "res/ui/" gives an
    /// empty string; a string with no '/' comes back whole.
    /// </summary>
    public string GetFileName(string szUrl)
    {
        string[] s = szUrl.Split('/');
        if (s.Length > 0)
        {
            return s[s.Length - 1];
        }
        else
        {
            return szUrl;
        }
    }

    /// <summary>
    /// A backslash anywhere wins over slashes, so "a\\b/c.txt" gives "a" rather than "a\\b". The
    /// path must contain a separator, because an index of -1 makes Substring throw.
    /// </summary>
    public string GetFileDirectory(string szPath)
    {
        int index = szPath.LastIndexOf("\\");
        if (index < 0) index = szPath.LastIndexOf("/");
        return szPath.Substring(0, index);
    }

    /// <summary>
    /// 网页资源是否可用 
    /// </summary>
    /// <param name="webResourceAddress">网页资源的地址（URL）</param>
    public static bool IsWebResourceAvailable(string webResourceAddress)
    {
        try
        {
            // Sends HEAD with a one-second timeout, and only status 200 returns true. Error
            // statuses and timeouts raise WebException and give false, while an address that new
            // Uri cannot parse throws to the caller.
            HttpWebRequest request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(webResourceAddress));
            request.Method = "HEAD";
            request.Timeout = 1000;
            //****此处可以得到请求的返回状态
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return response.StatusCode == HttpStatusCode.OK;
            }
        }
        catch (WebException)
        {
            return false;
        }
    }

    /// <summary>
    /// Queues the action on the thread pool and returns without waiting; the returned value is
    /// always null. An exception thrown by the action is not caught here and does not reach the
    /// caller of Download or Upload.
    /// </summary>
    public static Thread RunAsync(Action a)
    {
        ThreadPool.QueueUserWorkItem(
        delegate(object state)
        {
            a();
        }, null);
        return null;
    }

    /// <summary>
    /// Downloads in one pass with WebClient, sized by a separate GetFileLength request and without
    /// retries; the single-task Download uses it.
    /// </summary>
    private ELoadState _DoDownload(HttpTask task, HttpLoadEvent onCallback)
    {
        if (_shouldStop) return ELoadState.HS_TIMEOUT;

        this._currTask = task;

        // The relative path is appended to the data path with no separator inserted between them.
        string savePath = MobileUtil.DataPath + task._relaPath;

        // A file already at the save path is read whole and checked against the task's checksum
        // before any network use.
        if (File.Exists(savePath))
        {
            FileStream cachedFile = File.Open(savePath, FileMode.Open);
            if (cachedFile != null)
            {
                byte[] bytes = new byte[cachedFile.Length];
                cachedFile.Read(bytes, 0, (int)cachedFile.Length);
                cachedFile.Close();

                uint crc = MobileUtil.GenCheckSum(bytes);

                if (crc == task._checksum)
                {
                    // A cache hit reports the URL in place of the save path, the file length as
                    // both done and total bytes, and three times the length as the speed; for
                    // example, 1000 bytes report a speed of 3000.
                    onCallback(ELoadState.HS_COMPLETED, task._url, task._url, bytes.Length, bytes.Length * 3, bytes.Length, task._checksum);
                    return ELoadState.HS_SUCCESS;
                }
                else
                {
                    // A checksum mismatch deletes the file, so the download below starts with no
                    // file at the save path.
                    System.IO.File.Delete(savePath);
                }
            }
        }

        // Tasks whose URL is neither file nor http are reported complete as 1 byte of 1, with no
        // transfer.
        if (GetUrlType(task._url) == EUrlType.URL_LOCAL)
        {
            onCallback(ELoadState.HS_COMPLETED, task._url, task._url, 1, 1, 1, task._checksum);
            return ELoadState.HS_SUCCESS;
        }

        int totalLen = 0;
        try
        {
            // The size comes from a separate request before the body is fetched.
            totalLen = GetFileLength(task._url);
        }
        catch (WebException ex)
        {
            // A missing file or an unreachable server fails the download like an unknown size.
            Log.Write(ex.Message);
        }
        // A Content-Length of -1 (unknown) or 0, and a failed size request, all end here with
        // HS_FAILURE.
        if (totalLen <= 0)
        {
            onCallback(ELoadState.HS_FAILURE, task._url, savePath, 0, 0, totalLen, task._checksum);
            return ELoadState.HS_FAILURE;
        }
        // OpenRead issues a second request, this time for the body.
        WebClient client = new WebClient();
        Stream webStream = client.OpenRead(task._url);
        if (!webStream.CanRead)
        {
            webStream.Close();
            client.Dispose();
            onCallback(ELoadState.HS_FAILURE, task._url, savePath, 0, 0, totalLen, task._checksum);
            return ELoadState.HS_FAILURE;
        }

        //创建本地文件写入流
        string dir = GetFileDirectory(savePath);
        if (!System.IO.Directory.Exists(dir))
            System.IO.Directory.CreateDirectory(dir);

        Stream fileStream = new FileStream(savePath, FileMode.OpenOrCreate);

        int readCount = 0;
        int totalReadCnt = 0;
        // With no minimum read size the buffer spans the whole file, for example 2 MB for a 2 MB
        // file; otherwise it is the task's minimum read size.
        int minReadByte = task._minReadSize == 0 ? totalLen : task._minReadSize;
        int bytesPos = 0;
        int fileTrans = 0;
        float refreshSpeed = 0;
        int prevTick = Environment.TickCount;

        // Reads fill the buffer from bytesPos and wrap to 0 when it is full. Each chunk is written
        // to the file right after its read, so the buffer only bounds how much one read may
        // return.
        byte[] buffer = new byte[minReadByte];
        do
        {
            if (_shouldStop)
            {
                webStream.Close();
                fileStream.Close();
                client.Dispose();
                return ELoadState.HS_TIMEOUT;
            }
            if (task._timeout > 0)
            {
                // The timeout is in seconds, measured from the start or from the last progress
                // report. With _timeout of 5, a gap of more than 5000 ms since either point
                // deletes the partial file and reports HS_TIMEOUT.
                if (Environment.TickCount - prevTick > task._timeout * 1000)
                {
                    webStream.Close();
                    fileStream.Close();
                    client.Dispose();
                    System.IO.File.Delete(savePath);
                    onCallback(ELoadState.HS_TIMEOUT, task._url, savePath, 0, 0, 0, task._checksum);
                    return ELoadState.HS_TIMEOUT;
                }
            }
            try
            {
                readCount = webStream.Read(buffer, bytesPos, buffer.Length - bytesPos);
            }
            catch (Exception ex)
            {
                // A connection lost mid-file ends the stream early.
                Log.Write(ex.Message);
                readCount = 0;
            }
            if (readCount == 0)
            {
                // The stream has ended; ending it short of the length fails the download.
                if (totalReadCnt < totalLen)
                {
                    webStream.Close();
                    fileStream.Close();
                    client.Dispose();
                    System.IO.File.Delete(savePath);
                    onCallback(ELoadState.HS_FAILURE, task._url, savePath, 0, 0, totalLen, task._checksum);
                    return ELoadState.HS_FAILURE;
                }
                break;
            }
            // Writes exactly the bytes just read, from where they were placed in the buffer.
            fileStream.Write(buffer, bytesPos, readCount);
            totalReadCnt += readCount;
            fileTrans += readCount;
            bytesPos += readCount;
            if (bytesPos >= buffer.Length) bytesPos = 0;
            int diff = Environment.TickCount - prevTick;
            // Once 500 ms or more have passed, the bytes since the last report are doubled into a
            // per-second rate, so 40,000 bytes in one window report 80,000. The per-window counter
            // then restarts.
            if (diff >= 500)
            {
                refreshSpeed = fileTrans * 2;
                prevTick = Environment.TickCount;
                onCallback(ELoadState.HS_LOADING, task._url, savePath, fileTrans, refreshSpeed, totalLen, task._checksum);
                fileTrans = 0;
            }
        } while (totalReadCnt < totalLen);
        fileStream.Flush();
        fileStream.Close();
        webStream.Close();
        client.Dispose();

        // If no report window ever closed, the speed is the bytes seen multiplied by 100;
        // otherwise the final callback carries the last window's rate. Here fileTrans holds only
        // the bytes since the last report.
        if (refreshSpeed <= 0) refreshSpeed = fileTrans * 100;
        onCallback(ELoadState.HS_COMPLETED, task._url, savePath, fileTrans, refreshSpeed, totalLen, task._checksum);
        fileTrans = 0;
        return ELoadState.HS_SUCCESS;
    }

    /// <summary>
    /// Downloads with HttpWebRequest, retrying up to MaxTryTimes, and sorts out 404 and connection
    /// failures for the queue loop in Download(Queue).
    /// </summary>
    private ELoadState _DoHttpDownload(HttpTask task, HttpLoadEvent onCallback)
    {
        if (_shouldStop) return ELoadState.HS_TIMEOUT;

        this._currTask = task;

        string savePath = MobileUtil.DataPath + task._relaPath;

        if (File.Exists(savePath))
        {
            FileStream cachedFile = File.Open(savePath, FileMode.Open);
            if (cachedFile != null)
            {
                byte[] bytes = new byte[cachedFile.Length];
                cachedFile.Read(bytes, 0, (int)cachedFile.Length);
                cachedFile.Close();

                uint crc = MobileUtil.GenCheckSum(bytes);

                if (crc == task._checksum)
                {
                    onCallback(ELoadState.HS_COMPLETED, task._url, task._url, bytes.Length, bytes.Length * 3, bytes.Length, task._checksum);
                    return ELoadState.HS_SUCCESS;
                }
                else
                {
                    System.IO.File.Delete(savePath);
                }
            }
        }

        if (GetUrlType(task._url) == EUrlType.URL_LOCAL)
        {
            onCallback(ELoadState.HS_COMPLETED, task._url, task._url, 1, 1, 1, task._checksum);
            return ELoadState.HS_SUCCESS;
        }

        //创建本地文件写入流
        string dir = GetFileDirectory(savePath);
        // Creates the folder tree for the save path; GetFileDirectory needs a separator in
        // savePath.
        if (!System.IO.Directory.Exists(dir))
            System.IO.Directory.CreateDirectory(dir);

        int totalReadCnt = 0;
        int totalLen = 0;
        int fileTrans = 0;
        float refreshSpeed = 0;
        int tryCount = 0;

        // Each attempt starts a new request. tryCount rises on a bad response or a short body, and
        // the loop ends after a full body or three failed attempts.
        do
        {

            HttpWebRequest req = WebRequest.Create(task._url) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;
            // Allows ten seconds for the response and thirty for each read or write on the stream.
            req.Timeout = 10000;
            req.ReadWriteTimeout = 30000;

            WebResponse ret = null;
            try
            {
                ret = req.GetResponse();
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                // The error is classified by its message text. "404" gives HS_NOFILE, which stops
                // the queue, and "ConnectFailure" gives HS_TIMEOUT, which requeues the task; any
                // other error leaves ret null and falls through to a retry.
                if (ex.Message.Contains("404"))
                {
                    onCallback(ELoadState.HS_NOFILE, task._url, savePath, totalReadCnt, refreshSpeed, totalLen, task._checksum);
                    return ELoadState.HS_NOFILE;
                }
                else if (ex.Message.Contains("ConnectFailure"))
                {
                    onCallback(ELoadState.HS_TIMEOUT, task._url, savePath, totalReadCnt, refreshSpeed, totalLen, task._checksum);
                    return ELoadState.HS_TIMEOUT;
                }
            }
            HttpWebResponse response = ret as HttpWebResponse;
            // A missing response, any status other than 200, or an unknown or zero length counts
            // as a failed attempt. The continue jumps to the loop condition, so this also counts
            // against MaxTryTimes.
            if (response == null || response.StatusCode != HttpStatusCode.OK || response.ContentLength <= 0)
            {
                if (ret != null)
                {
                    ret.Close();
                }
                tryCount++;
                Log.Write(LogLevel.ERROR, "Http download:{0}, try count:{1}:", task._url, tryCount);
                Thread.Sleep(200);
                continue;
            }

            // The counters restart for each attempt, so a retry reports progress from zero.
            fileTrans = 0;
            refreshSpeed = 0f;
            totalReadCnt = 0;
            totalLen = (int)response.ContentLength;
            Stream webStream = ret.GetResponseStream();
            Stream fileStream = new FileStream(savePath, FileMode.OpenOrCreate);

            int readCount = 0;
            int bytesPos = 0;
            int prevTick = Environment.TickCount;
            // A 1 KB buffer, filled from bytesPos and wrapped to 0 when full, as in _DoDownload.
            byte[] bytes = new byte[1024];
            do
            {
                if (_shouldStop)
                {
                    webStream.Close();
					fileStream.Close();
					return ELoadState.HS_TIMEOUT;
				}
                if (task._timeout > 0)
                {
                    if (Environment.TickCount - prevTick > task._timeout * 1000)
                    {
                        webStream.Close();
						fileStream.Close();
						System.IO.File.Delete(savePath);
                        onCallback(ELoadState.HS_TIMEOUT, task._url, savePath, 0, 0, 0, task._checksum);
                        return ELoadState.HS_TIMEOUT;
                    }
                }
                try
                {
                    readCount = webStream.Read(bytes, bytesPos, bytes.Length - bytesPos);
                }
                catch (Exception ex)
                {
                    // A connection lost mid-file ends the stream early, so the file is tried again.
                    Log.Write(ex.Message);
                    readCount = 0;
                }
                // An empty or failed read ends this attempt, and the length check after the loop
                // decides whether to retry.
                if (readCount == 0)
                {
                    break;
                }
                else
                {
                    fileStream.Write(bytes, bytesPos, readCount);
                    totalReadCnt += readCount;
                    fileTrans += readCount;
                    bytesPos += readCount;
                    if (bytesPos >= bytes.Length) bytesPos = 0;
                    int diff = Environment.TickCount - prevTick;
                    if (diff >= 500)
                    {
                        refreshSpeed = fileTrans * 2;
                        prevTick = Environment.TickCount;
                        onCallback(ELoadState.HS_LOADING, task._url, savePath, fileTrans, refreshSpeed, totalLen, task._checksum);
                        fileTrans = 0;
                    }
                }
            } while (totalReadCnt < totalLen);

            webStream.Close();
            fileStream.Close();
            // Only a body that matches Content-Length exactly ends the retries; a short body is
            // logged and waits 200 ms before the next attempt.
            if (totalReadCnt == totalLen)
            {
                break;
            }
            else
            {
                tryCount++;
                Log.Write(LogLevel.ERROR, "Http download:{0}, try count:{1}:", task._url, tryCount);
                Thread.Sleep(200);
            }
        } while (tryCount < MaxTryTimes);

        // Reached after three failed attempts; any partial file is deleted before failure is
        // reported.
        if (tryCount >= MaxTryTimes)
        {
            if (File.Exists(savePath))
            {
                System.IO.File.Delete(savePath);
            }
            onCallback(ELoadState.HS_FAILURE, task._url, savePath, totalReadCnt, refreshSpeed, totalLen, task._checksum);
            return ELoadState.HS_FAILURE;
        }

        if (refreshSpeed <= 0) refreshSpeed = fileTrans * 100;
        // Fails and deletes the file if the body is short of the length or the length is not
        // positive.
        if ((totalReadCnt < totalLen) || (totalLen <= 0))
        {
            onCallback(ELoadState.HS_FAILURE, task._url, savePath, totalReadCnt, refreshSpeed, totalLen, task._checksum);
            System.IO.File.Delete(savePath);
            return ELoadState.HS_FAILURE;
        }
        // On success the total passed is the count of bytes read, which here equals the response's
        // Content-Length.
        onCallback(ELoadState.HS_COMPLETED, task._url, savePath, fileTrans, refreshSpeed, totalReadCnt, task._checksum);
        fileTrans = 0;
        return ELoadState.HS_SUCCESS;
    }

    /// <summary>
    /// Posts the file at the task's save path as one multipart/form-data part named "file". It
    /// streams the file without buffering and reports progress the same way the downloads do.
    /// </summary>
    private ELoadState _DoUpload(HttpTask task, HttpLoadEvent onCallback)
    {
        if (_shouldStop) return ELoadState.HS_TIMEOUT;

        string saveFile = MobileUtil.DataPath + task._relaPath;

        // The boundary ends with the current time's ticks in hex, so each call builds a different
        // boundary.
        string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
        //创建请求对象
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(task._url);
        request.ContentType = "multipart/form-data; boundary=" + boundary;
        request.Method = "POST";
        request.KeepAlive = true;
        request.Credentials = CredentialCache.DefaultCredentials;
        // With buffering off, the content length must be known before the request stream is
        // opened, which is why it is computed first.
        request.AllowWriteStreamBuffering = false;

        // The opening delimiter is CRLF, two dashes, the boundary, then CRLF.
        byte[] tempLine = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
        string str = "Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n" +
            "Content-Type: application/octet-stream\r\n\r\n";
        // The part's filename field carries the full local path.
        string fileHeader = string.Format(str, "file", saveFile);
        byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
        long fileLength = new FileInfo(saveFile).Length;
        // For a boundary of B characters the opening line is B+6 bytes and the closing line B+8,
        // so twice the opening line plus 2 covers both: 2(B+6)+2 equals (B+6)+(B+8). The body sent
        // must match this length exactly.
        request.ContentLength = fileLength + fileHeaderBytes.Length + tempLine.Length * 2 + 2;
        Stream requestStream = request.GetRequestStream();
        requestStream.Write(tempLine, 0, tempLine.Length);
        requestStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
        FileStream fs = new FileStream(saveFile, FileMode.Open, FileAccess.Read);
        if (fs == null)
        {
            onCallback(ELoadState.HS_FAILURE, task._url, saveFile, 0, 0, 0, task._checksum);
            return ELoadState.HS_FAILURE;
        }

        int prevTick = Environment.TickCount;
        byte[] buffer = new byte[4096];
        int count = 0;
        int readTotal = 0;
        int processBytes = 0;
        float refreshSpeed = 0;

        // Each 4 KB chunk is written and flushed as soon as it is read, and timeouts follow the
        // same rules as the downloads.
        do
        {
            if (_shouldStop)
            {
                // Aborted, as the body is short of the declared length and cannot be closed.
                request.Abort();
                fs.Close();
                return ELoadState.HS_TIMEOUT;
            }
            if (task._timeout > 0)
            {
                if (Environment.TickCount - prevTick > task._timeout * 1000)
                {
                    request.Abort();
                    fs.Close();
                    onCallback(ELoadState.HS_TIMEOUT, task._url, saveFile, 0, 0, 0, task._checksum);
                    return ELoadState.HS_TIMEOUT;
                }
            }
            count = fs.Read(buffer, 0, buffer.Length);
            if (0 == count)
            {
                break;
            }
            requestStream.Write(buffer, 0, count);
            requestStream.Flush();

            readTotal += count;
            processBytes += count;

            int diff = Environment.TickCount - prevTick;
            if (diff >= 500)
            {
                // Uses the same half-second rate as the downloads, so 100,000 bytes in one window
                // report 200,000.
                refreshSpeed = processBytes * 2;
                prevTick = Environment.TickCount;
                onCallback(ELoadState.HS_LOADING, task._url, saveFile, processBytes, refreshSpeed, (int)fileLength, task._checksum);
                processBytes = 0;
            }
        } while (readTotal < fileLength);

        // 写入结束边界
        tempLine = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
        // The closing delimiter adds two dashes after the boundary and is the last part of the
        // declared length.
        requestStream.Write(tempLine, 0, tempLine.Length);
        requestStream.Close();
        fs.Close();

        // The response tells whether the server took the file.
        try
        {
            // An error status raises WebException here and is reported as HS_FAILURE.
            request.GetResponse().Close();
        }
        catch (WebException ex)
        {
            Log.Write(LogLevel.ERROR, ex.Message);
            onCallback(ELoadState.HS_FAILURE, task._url, saveFile, 0, 0, (int)fileLength, task._checksum);
            return ELoadState.HS_FAILURE;
        }

        if (refreshSpeed <= 0) refreshSpeed = processBytes * 100;
        onCallback(ELoadState.HS_COMPLETED, task._url, saveFile, processBytes, refreshSpeed, (int)fileLength, task._checksum);
        processBytes = 0;
        return ELoadState.HS_SUCCESS;
    }

    /// <summary>
    /// Sends task._args as a URL-encoded form body with the shared cookies and returns the response
    /// text. onCallback is not used, and errors propagate as exceptions.
    /// </summary>
    private string _DoPost(HttpTask task, HttpLoadEvent onCallback)
    {
        string param = GenParamsString(task._args);
        // Values are already escaped by GenParamsString; under ASCII encoding, any non-ASCII
        // characters in keys become '?'.
        byte[] postData = Encoding.ASCII.GetBytes(param);
        HttpWebRequest req = WebRequest.Create(task._url) as HttpWebRequest;
        // _timeout is used directly as milliseconds here, while the download paths multiply it by
        // 1000.
        req.Timeout = (int)task._timeout;
        req.CookieContainer = _cookie;
        req.Method = "POST";
        req.ContentType = "application/x-www-form-urlencoded;charset=utf8";
        req.ContentLength = postData.Length;

        using (Stream stream = req.GetRequestStream())
        {
            stream.Write(postData, 0, postData.Length);
        }
        using (WebResponse response = req.GetResponse())
        {
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Sends a GET with the shared cookies and returns the body as text read by StreamReader;
    /// onCallback is not used.
    /// </summary>
    private string _DoGet(HttpTask task, HttpLoadEvent onCallback)
    {
        HttpWebRequest req = WebRequest.Create(task._url) as HttpWebRequest;
        req.Timeout = (int)task._timeout;
        req.CookieContainer = _cookie;
        req.Method = "GET";

        using (WebResponse response = req.GetResponse())
        {
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Joins entries as key=value with '&amp;' between them, escaping values but not keys. For
    /// {a:1, b:2} it gives "a=1&amp;b=2" or "b=2&amp;a=1", because Hashtable order is not insertion
    /// order; an empty table gives an empty string.
    /// </summary>
    private string GenParamsString(Hashtable argv)
    {
        string result = string.Empty;
        foreach (DictionaryEntry de in argv)
        {
            result += "&" + de.Key.ToString() + "=" + UnityEngine.WWW.EscapeURL(de.Value.ToString(), Encoding.UTF8);
        }

        // Drops the leading '&' that the first entry added.
        return result.Length > 0 ? result.Substring(1) : result;
    }

    private string CombineUrl(string url, params object[] args)
    {
        if (url.IndexOf("?") == -1)
            url += '?';
        if (url.Length == 0 || url[url.Length - 1] != '&')
            url += '&';

        return url + GenParamsString(ToHashTable(args));
    }

    /// <summary>
    /// Pairs the arguments as key, value, key, value; an odd count throws, and a repeated or null
    /// key makes Hashtable.Add throw.
    /// </summary>
    private Hashtable ToHashTable(params object[] args)
    {
        Hashtable hashtable = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            throw new Exception("Hash table requires an even number of arguments!");
        }
        else
        {
            int i = 0;
            while (i < args.Length - 1)
            {
                hashtable.Add(args[i], args[i + 1]);
                i += 2;
            }
            return hashtable;
        }
    }
    /// <summary>
    /// Uses the same pairing, but keys are converted with ToString and a repeated key keeps the
    /// last value, so ("a",1,"a",2) gives a=2.
    /// </summary>
    private Dictionary<string, object> ToDictionary(params object[] args)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        if (args.Length % 2 != 0)
        {
            throw new Exception("Hash table requires an even number of arguments!");
        }
        else
        {
            int i = 0;
            while (i < args.Length - 1)
            {
                dictionary[args[i].ToString()] = args[i + 1];
                i += 2;
            }
            return dictionary;
        }
    }
}
