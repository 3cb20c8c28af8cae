/*
 * Writes an asset's name and four integer fields to a stream with FileHelper and reads them back,
 * so Load must keep Save's field order.
 */
using System.IO;

public struct AssetHeader
{
    public string name;
    public int id;
    public int size;
    public int totalSize;
    public int depCount;

    public void Save(Stream stream)
    {
        FileHelper.WriteString(stream, name);
        FileHelper.WriteInt(stream, id);
        FileHelper.WriteInt(stream, size);
        FileHelper.WriteInt(stream, totalSize);
        FileHelper.WriteInt(stream, depCount);
    }

    /// <summary>
    /// The caller's buffer is passed by reference to ReadString, which may replace it.
    /// </summary>
    public void Load(Stream stream, ref byte[] bytes)
    {
        name = FileHelper.ReadString(stream, ref bytes);
        id = FileHelper.ReadInt(stream);
        size = FileHelper.ReadInt(stream);
        totalSize = FileHelper.ReadInt(stream);
        depCount = FileHelper.ReadInt(stream);
    }
}
