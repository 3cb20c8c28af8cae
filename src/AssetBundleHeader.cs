/*
 * Reads and writes small header records in a binary stream. Each record is a name string followed
 * by two little-endian ints, all handled through FileHelper. Load reads the fields in the same
 * order Save writes them, so the two methods must stay in step. AssetHeaderFile lends one shared
 * scratch buffer to every string read, and CheckFileHeader tests a loaded file header's name
 * against a fixed tag.
 */
using System.IO;
using System;

public struct FileHeader
{
    public string name;       // AssetFile name
    public int size;          // File Size
    public int typeCount;     // file count

    public void Save(Stream stream)
    {
        FileHelper.WriteString(stream, name);
        FileHelper.WriteInt(stream, size);
        FileHelper.WriteInt(stream, typeCount);
    }

    /// <summary>
    /// ReadString replaces bytes with a larger array when the name does not fit, and through ref
    /// the caller keeps that larger buffer.
    /// </summary>
    public void Load(Stream stream, ref byte[] bytes)
    {
        name = FileHelper.ReadString(stream, ref bytes);
        size = FileHelper.ReadInt(stream);
        typeCount = FileHelper.ReadInt(stream);
    }
}

public struct TypeHeader
{
	public string name;			// AssetFile Type name
	public int size;			// File Size
	public int assetCount;		// asset count

	public void Save(Stream stream)
	{
		FileHelper.WriteString(stream, name);
        FileHelper.WriteInt(stream, size);
		FileHelper.WriteInt(stream, assetCount);
	}

	public void Load(Stream stream, ref byte[] bytes)
	{
		name = FileHelper.ReadString(stream, ref bytes);
		size = FileHelper.ReadInt(stream);
		assetCount = FileHelper.ReadInt(stream);
	}
}

public class AssetHeaderFile
{
	/// <summary>
	/// One scratch buffer for every header load. It starts at 1024 bytes and ReadString grows it
	/// when needed. Clear sets it to null.
	/// </summary>
	static public byte[] bytes = new byte[1024];

    /// <summary>
    /// Fills the header through ref and also returns it; because the struct is a value type, the
    /// return is a separate copy.
    /// </summary>
    static public FileHeader LoadFileHeader(Stream stream, ref FileHeader header)
    {
        header.Load(stream, ref bytes);
        return header;
    }

	static public TypeHeader LoadTypeHeader(Stream stream, ref TypeHeader header)
	{
		header.Load(stream, ref bytes);
		return header;
	}

    static public AssetHeader LoadAssetHeader(Stream stream, ref AssetHeader header)
    {
		header.Load(stream, ref bytes);
		return header;
    }

	static public DepHeader LoadDepHeader(Stream stream, ref DepHeader header)
	{
		header.Load(stream, ref bytes);
		return header;
	}

    /// <summary>
    /// A header passes only when its name equals the exact tag, so a file written with any other
    /// name is rejected.
    /// </summary>
    static public bool CheckFileHeader(FileHeader header)
    {
        return header.name == "AssetList";
    }

	public static void Clear()
	{
		bytes = null;
	}
}
