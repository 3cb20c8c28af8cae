/*
 * Tests HttpLoader against real loopback HTTP servers. Each server is either ResourceServer
 * serving a temp files folder, or Host.Answer scripting one response per request. Each test hands
 * HttpTask items, queued or single, to the loader with Record as the progress callback. Reports
 * then waits for enough callback lines before the assertions run. Downloads land under
 * MobileUtil.DataPath, which the constructor points at a data folder inside the Host's temp
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

public class HttpLoaderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own Host, port and
    /// folders, and Dispose tears them down.
    /// </summary>
    private readonly Host _host = new Host();
    private readonly string _files;
    private readonly List<string> _reports = new List<string>();

    public HttpLoaderTests()
    {
        _files = Path.Combine(_host.Dir, "files");
        Directory.CreateDirectory(Path.Combine(_files, "sub"));
        // Byte i is stored as (byte)i, so the 6000 bytes repeat a 0 to 255 pattern; the size makes
        // the loader report progress before completion.
        File.WriteAllBytes(Path.Combine(_files, "big.bin"), Enumerable.Range(0, 6000).Select(i => (byte)i).ToArray());
        File.WriteAllText(Path.Combine(_files, "sub/small.txt"), "small file");
        // The trailing slash is needed because the tests and the loader append relative paths
        // directly to DataPath.
        MobileUtil.DataPath = Path.Combine(_host.Dir, "data") + "/";
    }

    public void Dispose()
    {
        _host.Dispose();
    }

    private string Url(string path)
    {
        return "http://127.0.0.1:" + _host.Port + "/" + path;
    }

    /// <summary>
    /// Callbacks can arrive on loader threads, so the list is locked. Only the state, the last URL
    /// segment and fileLength are kept; for example Url("sub/small.txt") with 10 bytes records
    /// "HS_COMPLETED small.txt 10".
    /// </summary>
    private bool Record(ELoadState state, string url, string path, float increment, float speed, int fileLength, uint checksum)
    {
        lock (_reports)
        {
            _reports.Add(state + " " + url.Substring(url.LastIndexOf('/') + 1) + " " + fileLength);
        }
        return true;
    }

    private string[] Reports(int count)
    {
        // Polls for up to 100 × 50 ms = 5 s and returns whatever has arrived. Asking for 99
        // therefore waits the full time and collects every report.
        for (int i = 0; i < 100 && _reports.Count < count; i++)
        {
            Thread.Sleep(50);
        }
        lock (_reports)
        {
            return _reports.ToArray();
        }
    }

    [Fact]
    public void QueueDownloadsEachFileWithProgressAndCompletion()
    {
        _host.Server = ResourceServer.Serve(_files, _host.Port, 4000);
        Queue<HttpTask> queue = new Queue<HttpTask>();
        queue.Enqueue(new HttpTask(Url("big.bin"), "big.bin", 0));
        queue.Enqueue(new HttpTask(Url("sub/small.txt"), "sub/small.txt", 0));
        HttpLoader loader = new HttpLoader();

        // Download returns a state, but callbacks can still be arriving afterwards, which is why
        // the reports are collected with Reports.
        Assert.Equal(ELoadState.HS_SUCCESS, loader.Download(queue, Record));
        // Keeps every non-loading report, plus loading reports whose fileLength is 6000, so the
        // big file's progress can be found among the others.
        string[] reports = Reports(99).Where(r => !r.StartsWith("HS_LOADING") || r.EndsWith("6000")).ToArray();
        Assert.Contains("HS_LOADING big.bin 6000", reports);
        Assert.Equal(new[] { "HS_COMPLETED big.bin 6000", "HS_COMPLETED small.txt 10" }, reports.Where(r => r.StartsWith("HS_COMPLETED")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(_files, "big.bin")), File.ReadAllBytes(MobileUtil.DataPath + "big.bin"));
        Assert.Equal("small file", File.ReadAllText(MobileUtil.DataPath + "sub/small.txt"));
    }

    [Fact]
    public void QueueTriesAFileAgainWhenItsConnectionDropsMidway()
    {
        byte[] whole = Enumerable.Range(0, 6000).Select(i => (byte)i).ToArray();
        // The first response declares 6000 bytes, sends 3000 and aborts. Only the second handler
        // sends the whole body, so the single completed report proves the loader requested the
        // file again.
        _host.Server = Host.Answer(_host.Port, c =>
        {
            c.Response.ContentLength64 = whole.Length;
            c.Response.OutputStream.Write(whole, 0, 3000);
            c.Response.Abort();
        }, c => Send(c, whole));
        Queue<HttpTask> queue = new Queue<HttpTask>();
        queue.Enqueue(new HttpTask(Url("big.bin"), "big.bin", 0));

        new HttpLoader().Download(queue, Record);
        Assert.Equal(new[] { "HS_COMPLETED big.bin 6000" }, Reports(1));
        Assert.Equal(whole, File.ReadAllBytes(MobileUtil.DataPath + "big.bin"));
    }

    [Fact]
    public void QueueSkipsAFileWithTheChecksumAndStopsAtAMissingOne()
    {
        _host.Server = ResourceServer.Serve(_files, _host.Port);
        Directory.CreateDirectory(MobileUtil.DataPath);
        byte[] cached = Encoding.UTF8.GetBytes("already here");
        File.WriteAllBytes(MobileUtil.DataPath + "cached.bin", cached);
        Queue<HttpTask> queue = new Queue<HttpTask>();
        // The expected checksum comes from GenCheckSum of the bytes already on disk. The loader
        // completes this task without a request, which the absence of /cached.bin from the server
        // log in Host.Output confirms.
        queue.Enqueue(new HttpTask(Url("cached.bin"), "cached.bin", MobileUtil.GenCheckSum(cached)));
        queue.Enqueue(new HttpTask(Url("missing.bin"), "missing.bin", 0));
        queue.Enqueue(new HttpTask(Url("sub/small.txt"), "sub/small.txt", 0));
        HttpLoader loader = new HttpLoader();

        loader.Download(queue, Record);
        Assert.Equal(new[] { "HS_COMPLETED cached.bin 12", "HS_NOFILE missing.bin 0" }, Reports(2));
        Assert.DoesNotContain("/cached.bin", _host.Output);
        Assert.Contains("GET /missing.bin 404", _host.Output);
        // Waits up to 2 s for the loader to stop. Two of the three tasks were taken off the queue,
        // and the one after the missing file remains, never downloaded.
        for (int i = 0; i < 100 && loader.Working; i++)
        {
            Thread.Sleep(20);
        }
        Assert.Single(queue);
        Assert.False(File.Exists(MobileUtil.DataPath + "sub/small.txt"));
    }

    [Fact]
    public void SingleDownloadSizesTheFileFirstAndLocalUrlsCompleteAtOnce()
    {
        _host.Server = ResourceServer.Serve(_files, _host.Port);
        HttpLoader loader = new HttpLoader();
        Assert.Equal(6000, loader.GetFileLength(Url("big.bin")));

        // The target path includes a folder, pkg, that does not exist yet, and the file is still
        // written under DataPath.
        loader.Download(new HttpTask(Url("big.bin"), "pkg/big.apk", 0, EHttpFileType.HFT_APK), Record);
        Assert.Equal(new[] { "HS_COMPLETED big.bin 6000" }, Reports(1));
        Assert.Equal(File.ReadAllBytes(Path.Combine(_files, "big.bin")), File.ReadAllBytes(MobileUtil.DataPath + "pkg/big.apk"));

        // A URL without the http scheme is treated as local and completes at once; the test
        // expects fileLength 1 here.
        loader.Download(new HttpTask("Data/local.bin", "local.bin", 0), Record);
        Assert.Equal("HS_COMPLETED local.bin 1", Reports(2)[1]);
    }

    [Fact]
    public void SingleDownloadFailsWhenTheStreamEndsShortOfTheSizedLength()
    {
        // The first request is answered with 6000 bytes, the size the loader records first. The
        // download request then gets only 10, so the task fails with the sized length and leaves
        // no file.
        _host.Server = Host.Answer(_host.Port, c => Send(c, new byte[6000]), c => Send(c, new byte[10]));
        HttpTask task = new HttpTask(Url("big.bin"), "big.bin", 0);
        task._timeout = 0;

        new HttpLoader().Download(task, Record);
        Assert.Equal(new[] { "HS_FAILURE big.bin 6000" }, Reports(1));
        Assert.False(File.Exists(MobileUtil.DataPath + "big.bin"));
    }

    private static void Send(HttpListenerContext context, byte[] body)
    {
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    [Fact]
    public void UploadPostsTheFileAsMultipartWithItsComputedLength()
    {
        byte[] body = null;
        string contentType = null;
        long declared = 0;
        // The first handler captures the whole request. The second drains the body and answers
        // 500, which drives the failure case at the end of the test.
        _host.Server = Host.Answer(_host.Port, context =>
        {
            MemoryStream received = new MemoryStream();
            context.Request.InputStream.CopyTo(received);
            declared = context.Request.ContentLength64;
            contentType = context.Request.ContentType;
            body = received.ToArray();
        }, context =>
        {
            context.Request.InputStream.CopyTo(Stream.Null);
            context.Response.StatusCode = 500;
        });
        Directory.CreateDirectory(MobileUtil.DataPath);
        byte[] file = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(MobileUtil.DataPath + "up.bin", file);

        new HttpLoader().Upload(new HttpTask(Url("upload"), "up.bin", 0), Record);
        Assert.Equal(new[] { "HS_COMPLETED upload 5000" }, Reports(1));
        for (int i = 0; i < 100 && body == null; i++)
        {
            Thread.Sleep(20);
        }
        // Takes everything after "boundary=" (9 characters) as the boundary string.
        string boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9);
        Assert.StartsWith("multipart/form-data", contentType);
        Assert.Equal(body.Length, declared);
        // Latin1 maps each byte to exactly one character, so string indexes equal byte offsets in
        // the body.
        string text = Encoding.Latin1.GetString(body);
        // The body opens with CRLF, the boundary line and the part headers, so the first blank
        // line ends the headers and the file bytes start 4 characters later.
        int start = text.IndexOf("\r\n\r\n") + 4;
        Assert.StartsWith("\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\";filename=\"" + MobileUtil.DataPath + "up.bin\"\r\nContent-Type: application/octet-stream\r\n\r\n", text);
        Assert.EndsWith("\r\n--" + boundary + "--\r\n", text);
        Assert.Equal(file, body.Skip(start).Take(file.Length).ToArray());
        // After the file come "\r\n--", the boundary and "--\r\n", which is 8 characters plus the
        // boundary; the declared length must cover exactly this.
        Assert.Equal(body.Length, start + file.Length + boundary.Length + 8);

        new HttpLoader().Upload(new HttpTask(Url("upload"), "up.bin", 0), Record);
        Assert.Equal("HS_FAILURE upload 5000", Reports(2)[1]);
    }

    [Fact]
    public void WebResourceIsAvailableOnlyWhenTheServerAnswers200()
    {
        _host.Server = ResourceServer.Serve(_files, _host.Port);
        Assert.True(HttpLoader.IsWebResourceAvailable(Url("sub/small.txt")));
        Assert.False(HttpLoader.IsWebResourceAvailable(Url("missing.bin")));
        // A newly chosen free port has no listener, so the connection is refused, and that counts
        // as unavailable.
        Assert.False(HttpLoader.IsWebResourceAvailable("http://127.0.0.1:" + Host.FreePort() + "/x"));
    }
}
