/*
 * Encodes ints, bools, byte arrays and UTF-8 strings into a stream and decodes them back. Ints
 * take four bytes, least significant first. Byte arrays and strings carry an int length prefix,
 * and a null or empty one is written as a bare zero length. Each read method expects the layout
 * its matching write produced. The write methods return false only when the stream is null.
 */
using System;
using System.IO;

public class FileHelper
{
    /*
     *          Write Int
     */
    public static bool WriteInt(Stream stream, int value)
    {
        if (stream == null)
        {
            return false;
        }
        // Splits the value into four bytes, low byte first, so 0x12345678 is written as 78 56 34
        // 12.
        int low = value & 0xFF;
		int high1 = (value >> 8) & 0xFF;
		int high2 = (value >> 16) & 0xFF;
		int high3 = (value >> 24) & 0xFF;
        stream.WriteByte((byte)low);
		stream.WriteByte((byte)high1);
		stream.WriteByte((byte)high2);
		stream.WriteByte((byte)high3);
        return true;
    }

    /*
    /*          Write Bytes
    /*
    /*   Format      int length + byte[] buffer
    */
    public static bool WriteBytes(Stream stream, byte[] bytes)
    {
        if (stream == null)
        {
            return false;
        }
        if (bytes == null || bytes.Length <= 0)
        {
            return WriteInt(stream, 0);
        }

        // The length goes first, so ReadBytes knows how many bytes to take before the payload.
        if (!WriteInt(stream, bytes.Length))
        {
            return false;
        }

        stream.Write(bytes, 0, bytes.Length);
        return true;
    }

    /*
    /*          Write String
    /*
    /*   Format      int length + byte[] buffer
    */
    public static bool WriteString(Stream stream, string str)
    {
        if (stream == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(str))
        {
            return WriteInt(stream, 0);
        }

        // The prefix counts UTF-8 bytes, not characters, so a string with multibyte characters
        // gets a prefix larger than its Length.
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(str);
        return WriteBytes(stream, buffer);
    }

    /*
     *          Write Bool
     *
     *  Format          byte : 0 false, 1 true
    */
    public static bool WriteBool(Stream stream, bool value)
    {
        if (stream == null)
        {
            return false;
        }
        int tmp = value ? 1 : 0;
        stream.WriteByte((byte)tmp);
        return true;
    }
    
    /*
     *          Read Int
    */
    public static int ReadInt(Stream stream)
    {
        int low = stream.ReadByte();
        int high1 = stream.ReadByte();
        int high2 = stream.ReadByte();
        int high3 = stream.ReadByte();
        // Rebuilds the value low byte first, so the bytes 78 56 34 12 give 0x12345678.
        return (high3 << 24) | (high2 << 16) | (high1 << 8) | low;
    }

    /*
    /*          Read Bytes
    /*
    /*   Format      int length + byte[] buffer
    */
    public static byte[] ReadBytes(Stream stream)
    {
        int length = ReadInt(stream);
        // A zero or negative length comes back as null, not as an empty array.
        if (length <= 0)
        {
            return null;
        }

        byte[] bytes = new byte[length];
        int readLength = stream.Read(bytes, 0, length);
        // Stream.Read may return fewer bytes than requested, so the array is trimmed to what
        // actually arrived.
        if (readLength != length)
        {
            byte[] tmp = new byte[readLength];
            Buffer.BlockCopy(bytes, 0, tmp, 0, readLength);
            bytes = tmp;
        }

        return bytes;
    }

    /*
        *          Read Bool
        *
        *  Format          byte : 0 false, 1 true
       */
    public static bool ReadBool(Stream stream)
    {
        int value = stream.ReadByte();
        // Any nonzero byte reads as true, not only 1.
        return (value == 0) ? false : true;
    }

    /*
     *          Read String
     *  
     *  Format      int + byte[] buffer
    */
    public static string ReadString(Stream stream, ref byte[] bytes)
    {
        int len = ReadInt(stream);
        if (len <= 0)
        {
            return string.Empty;
        }

        // Reuses the caller's buffer and replaces it only when it is too small, so a long string
        // grows the buffer for all later reads.
        if (bytes.Length < len)
        {
            bytes = new byte[len];
        }

        // Decodes only the bytes actually read, so stale data left in the reused buffer from
        // earlier, longer reads is ignored.
        len = stream.Read(bytes, 0, len);
        return System.Text.Encoding.UTF8.GetString(bytes, 0, len);
    }
}
