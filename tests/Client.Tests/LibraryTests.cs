/*
 * Tests the client's utility layer without a full start. It covers Log's file and console output,
 * the asset list header round trip, FileHelper's binary layout, MobileUtil's checksums, file
 * helpers, paths and Android calls, VersionString parsing and SLua.WeakDictionary. Log tests build
 * a Host with a player or editor platform, because the platform decides whether lines go to a
 * daily file under the persistent folder or to the console captured in Host.Output. LogLines opens
 * the file with FileShare.ReadWrite, so reading succeeds even while another handle has it open for
 * writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    private static string LogFile(Host host)
    {
        // The file is named after the local date; UITests builds the same path.
        return Path.Combine(host.Persistent, "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
    }

    private static string[] LogLines(Host host)
    {
        string file = LogFile(host);
        if (!File.Exists(file))
        {
            return new string[0];
        }
        using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            // RemoveEmptyEntries drops the empty piece left after the final newline.
            return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
    }

    private static string[] WaitForLogLines(Host host, int count)
    {
        // Polls for up to 100 × 20 ms = 2 s.
        for (int i = 0; i < 100 && LogLines(host).Length < count; i++)
        {
            Thread.Sleep(20);
        }
        return LogLines(host);
    }

    [Fact]
    public void LogOutsideTheEditorWritesTheDailyFileInBatches()
    {
        using (Host host = new Host(RuntimePlatform.WindowsPlayer))
        {
            for (int i = 1; i < Log.MAX_TEMP_LOG; i++)
            {
                Log.Write(LogLevel.INFO, "line {0}", i);
            }
            Log.Write(LogLevel.DEBUG, "debug line");
            Log.Write(LogLevel.WARN, "warn line");
            Thread.Sleep(200);
            // Nothing reaches the file until the batch is full, even after 200 ms.
            Assert.Empty(LogLines(host));

            Log.Write(LogLevel.ERROR, "line 20");
            string[] batch = WaitForLogLines(host, 20);
            Assert.Equal(20, batch.Length);
            // Each file line is the bracketed time in four numeric fields, the bracketed level, a
            // colon and the message.
            Assert.Matches(@"^\[\d+:\d+:\d+:\d+\]\[Info\]:line 1$", batch[0]);
            Assert.EndsWith("[Error]:line 20", batch[19]);

            Log.Write(LogLevel.INFO, "after the batch");
            Log.Except(new Exception("outer", MakeInner()), "context");
            // Only 3 more lines are awaited, far below a new batch, so the test expects Except to
            // write at once along with the pending "after the batch" line. Index 21 is the header,
            // and the exception text follows from index 22.
            string[] critical = WaitForLogLines(host, 23);
            Assert.Contains("[Critical]: [EXCEPT]: context", critical[21]);
            Assert.Contains("outer   at LibraryTests.MakeInner", string.Join("\n", critical.Skip(22)));

            Log.Write(LogLevel.INFO, "last");
            // Close writes out the partial batch, so "last" becomes the final line.
            Log.Close();
            Assert.EndsWith("[Info]:last", LogLines(host).Last());
            Assert.DoesNotContain(LogLines(host), l => l.Contains("debug line") || l.Contains("warn line"));
            // On a player platform nothing is echoed to the console.
            Assert.DoesNotContain("line 1", host.Output);
        }
    }

    [Fact]
    public void LogFromTwoThreadsWritesEachLineOnceAndWhole()
    {
        using (Host host = new Host(RuntimePlatform.WindowsPlayer))
        {
            // Long lines take longer to write than to log, so batches are written while both
            // threads go on logging; not every round meets the fault, so there are several.
            string padding = new string('x', 10000);
            for (int round = 0; round < 8; round++)
            {
                // The Range parameter t is a separate variable for each lambda, so the two threads
                // log as thread 0 and thread 1.
                Thread[] threads = Enumerable.Range(0, 2).Select(t => new Thread(() =>
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        Log.Write(LogLevel.INFO, "thread {0} entry {1} {2}", t, i, padding);
                    }
                })).ToArray();
                Array.ForEach(threads, t => t.Start());
                Array.ForEach(threads, t => t.Join());
                Thread.Sleep(50);
                // Close writes out what remains. The file is then compared as a sorted set, so
                // order does not matter, but every line must appear exactly once with its 10000 x
                // characters intact.
                Log.Close();
                IEnumerable<string> expected = Enumerable.Range(0, 2000).Select(n => "thread " + n / 1000 + " entry " + n % 1000 + " " + padding);
                // Strips everything up to and including "[Info]:" (7 characters), leaving only the
                // logged text.
                Assert.Equal(expected.OrderBy(l => l), LogLines(host).Select(l => l.Substring(l.IndexOf("[Info]:") + 7)).OrderBy(l => l));
                File.Delete(LogFile(host));
                // Deleting the file and resetting Log's flags lets the next round start from an
                // empty file with a fresh log.
                Host.Reset();
            }
        }
    }

    private static Exception MakeInner()
    {
        try
        {
            // Throwing fills in StackTrace, which is why the MakeInner frame shows up in the
            // logged text; an exception that is only constructed has none.
            throw new InvalidOperationException("inner");
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    [Fact]
    public void LogInTheEditorGoesToTheConsole()
    {
        using (Host host = new Host())
        {
            Log.Write(LogLevel.ERROR, "bad {0}", 1);
            Log.Write("debug {0}", 2);
            Log.Except(new Exception("boom"));
            // In the editor, lines go to the console: errors carry "Error: ", plain Write carries
            // no prefix, and Except adds " [EXCEPT]: " after the error prefix. No logs folder is
            // made.
            Assert.Contains("Error: bad 1\ndebug 2\nError:  [EXCEPT]: boom", host.Output);
            Assert.False(Directory.Exists(Path.Combine(host.Persistent, "logs")));
        }
    }

    [Fact]
    public void AssetListHeadersReadBackAsSaved()
    {
        MemoryStream stream = new MemoryStream();
        new FileHeader { name = "AssetList", size = 10, typeCount = 1 }.Save(stream);
        new TypeHeader { name = "Script", size = 20, assetCount = 1 }.Save(stream);
        // The non-ASCII name and the negative id exercise string encoding and signed ints in the
        // round trip.
        new AssetHeader { name = "模块", id = -3, size = 30, totalSize = 40, depCount = 1 }.Save(stream);
        new DepHeader { id = "common", size = 50 }.Save(stream);
        stream.Position = 0;

        FileHeader file = new FileHeader();
        TypeHeader type = new TypeHeader();
        AssetHeader asset = new AssetHeader();
        DepHeader dep = new DepHeader();
        AssetHeaderFile.LoadFileHeader(stream, ref file);
        AssetHeaderFile.LoadTypeHeader(stream, ref type);
        AssetHeaderFile.LoadAssetHeader(stream, ref asset);
        AssetHeaderFile.LoadDepHeader(stream, ref dep);
        Assert.Equal(("AssetList", 10, 1), (file.name, file.size, file.typeCount));
        Assert.Equal(("Script", 20, 1), (type.name, type.size, type.assetCount));
        Assert.Equal(("模块", -3, 30, 40, 1), (asset.name, asset.id, asset.size, asset.totalSize, asset.depCount));
        Assert.Equal(("common", 50), (dep.id, dep.size));
        // Loading consumes exactly the bytes that were saved, with nothing left over.
        Assert.Equal(stream.Length, stream.Position);
        Assert.True(AssetHeaderFile.CheckFileHeader(file));
        // A header with the name in lower case and every other field zero is rejected.
        Assert.False(AssetHeaderFile.CheckFileHeader(new FileHeader { name = "assetlist" }));
    }

    [Fact]
    public void FileHelperWritesLittleEndianIntsLengthPrefixedStringsBytesAndBools()
    {
        MemoryStream stream = new MemoryStream();
        FileHelper.WriteInt(stream, 0x12345678);
        FileHelper.WriteInt(stream, -2);
        FileHelper.WriteString(stream, "神a");
        FileHelper.WriteBytes(stream, new byte[] { 9, 8 });
        FileHelper.WriteBytes(stream, new byte[0]);
        FileHelper.WriteBool(stream, true);
        FileHelper.WriteBool(stream, false);
        // Ints are little-endian, so -2 becomes FE FF FF FF. The string's length prefix of 4
        // counts encoded bytes, not its two characters.
        Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12, 0xFE, 0xFF, 0xFF, 0xFF, 4, 0, 0, 0, 0xE7, 0xA5, 0x9E, (byte)'a' }, stream.ToArray().Take(16));

        stream.Position = 0;
        byte[] buffer = new byte[1];
        Assert.Equal(0x12345678, FileHelper.ReadInt(stream));
        Assert.Equal(-2, FileHelper.ReadInt(stream));
        Assert.Equal("神a", FileHelper.ReadString(stream, ref buffer));
        Assert.Equal(new byte[] { 9, 8 }, FileHelper.ReadBytes(stream));
        // An empty byte array reads back as null, not as an empty array.
        Assert.Null(FileHelper.ReadBytes(stream));
        Assert.True(FileHelper.ReadBool(stream));
        Assert.False(FileHelper.ReadBool(stream));
    }

    [Fact]
    public void MobileUtilChecksumsAndDecode()
    {
        Assert.Equal(807794786u, MobileUtil.GenCheckSum(System.Text.Encoding.ASCII.GetBytes("abc")));
        // The expected value is the standard lowercase hex MD5 digest of "abc".
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MobileUtil.GenMD5(System.Text.Encoding.ASCII.GetBytes("abc")));
        byte[] data = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();
        Assert.Equal(new byte[] { 170, 229, 175, 22, 84, 191, 42, 252, 9, 10 }, MobileUtil.Decode(data, 12345));
        // A null input throws instead of returning an empty result.
        Assert.Throws<ArgumentNullException>(() => MobileUtil.Decode(null, 1));
    }

    [Fact]
    public void MobileUtilFilesAndPaths()
    {
        using (Host host = new Host())
        {
            MobileUtil.DataPath = Path.Combine(host.Dir, "data") + "/";
            MobileUtil.WriteStringFile("a/text.txt", "a longer text");
            // The string overload replaces the file, so the shorter text leaves no tail behind.
            // The list overload below appends, giving "one" then "two".
            MobileUtil.WriteStringFile("a/text.txt", "short");
            Assert.Equal("short", File.ReadAllText(MobileUtil.DataPath + "a/text.txt"));
            MobileUtil.WriteStringFile("a/lines.txt", new List<string> { "one" });
            MobileUtil.WriteStringFile("a/lines.txt", new List<string> { "two" });
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(MobileUtil.DataPath + "a/lines.txt"));
            MobileUtil.WriteByteFile("a/b/bytes.bin", new byte[4096]);
            // Writing 2048 bytes over 4096 truncates the file.
            MobileUtil.WriteByteFile("a/b/bytes.bin", new byte[2048]);
            Assert.Equal(2048, MobileUtil.ReadFile(MobileUtil.DataPath + "a/b/bytes.bin").Length);
            Assert.Null(MobileUtil.ReadFile(MobileUtil.DataPath + "none.bin"));
            File.WriteAllBytes(MobileUtil.DataPath + "a/kb.bin", new byte[1024]);
            // About 5 + 8 + 2048 + 1024 = 3085 bytes are under DataPath (with "\n" line endings),
            // and 3085 / 1024 = 3 in integer division, which the asserted 3 matches.
            Assert.Equal(3, MobileUtil.GetAllFileSize(MobileUtil.DataPath));
            // A folder that does not exist gives 0 rather than throwing.
            Assert.Equal(0, MobileUtil.GetAllFileSize(MobileUtil.DataPath + "none"));

            // Without the flag, only files directly in the folder go and subfolders stay; with
            // true, nothing is left inside.
            MobileUtil.DeleteFiles(MobileUtil.DataPath + "a");
            Assert.Empty(Directory.GetFiles(MobileUtil.DataPath + "a"));
            Assert.True(File.Exists(MobileUtil.DataPath + "a/b/bytes.bin"));
            MobileUtil.DeleteFiles(MobileUtil.DataPath + "a", true);
            Assert.Empty(Directory.GetFileSystemEntries(MobileUtil.DataPath + "a"));

            // GetAssetPath keeps the path from "Assets/" onward, and GetSubAssetPath also drops
            // "Assets/".
            Assert.Equal("Assets/UI/a.png", MobileUtil.GetAssetPath("/work/game/Assets/UI/a.png"));
            Assert.Equal("UI/a.png", MobileUtil.GetSubAssetPath("/work/game/Assets/UI/a.png"));
        }
    }

    [Fact]
    public void MobileUtilDeviceInfoAndAndroidCalls()
    {
        using (Host host = new Host())
        {
            Assert.Contains("CPU核数 : " + Environment.ProcessorCount, MobileUtil.MobileInfo());
            Assert.Contains("persistentDataPath: " + host.Persistent, MobileUtil.MobileInfo());
            // Off Android the call does nothing. Once the platform is Android, the call is logged
            // with its target and arguments joined by ", ".
            MobileUtil.CallAndroidJava("vibrate", 1, "x");
            Assert.DoesNotContain("[Java]", host.Output);
            Application.platform = RuntimePlatform.Android;
            MobileUtil.CallAndroidJava("vibrate", 1, "x");
            Assert.Contains("[Java] com.unity3d.player.UnityPlayer.currentActivity.vibrate(1, x)", host.Output);
        }
    }

    [Fact]
    public void VersionStringNeedsFourParts()
    {
        using (Host host = new Host())
        {
            VersionString version = VersionString.CreateVersion("1.2.3.4");
            Assert.Equal((1, 2, 3, 4), (version.BigVersion, version.MiddleVersion, version.SmallVersion, version.ResVersion));
            // A three-part version logs the format error and then throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => VersionString.CreateVersion("1.2.3"));
            Assert.Contains("Error Version Format : 1.2.3", host.Output);
        }
    }

    [Fact]
    public void WeakDictionaryKeepsLiveValuesAndRefusesOverwrites()
    {
        SLua.WeakDictionary<string, object> dictionary = new SLua.WeakDictionary<string, object>();
        object value = new object();
        dictionary["a"] = value;
        Assert.Same(value, dictionary["a"]);
        // Assigning to a key already present throws, rather than replacing the value.
        Assert.Throws<ArgumentException>(() => dictionary["a"] = new object());
        Assert.Throws<KeyNotFoundException>(() => dictionary["b"]);
        // Keeps the value reachable to the end, so the weak entry cannot be collected in the
        // middle of the test.
        GC.KeepAlive(value);
    }
}
