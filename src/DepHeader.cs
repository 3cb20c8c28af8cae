/*
 * Writes a dependency's string id and integer size to a stream and reads them back in that same
 * order.
 */
using System.IO;

public struct DepHeader
{
    public string id;
    public int size;

    public void Save(Stream stream)
    {
        FileHelper.WriteString(stream, id);
        FileHelper.WriteInt(stream, size);
    }

    public void Load(Stream stream, ref byte[] bytes)
    {
        id = FileHelper.ReadString(stream, ref bytes);
        size = FileHelper.ReadInt(stream);
    }
}
