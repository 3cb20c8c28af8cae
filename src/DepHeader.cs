using System.IO;

public struct DepHeader
{
    public string id;
    public int size;

    public void Save(Stream steam)
    {
        FileHelper.WriteString(steam, id);
        FileHelper.WriteInt(steam, size);
    }

    /// <summary>
    /// This must mirror Save's order: the id string, then the size.
    /// </summary>
    public void Load(Stream steam, ref byte[] bytes)
    {
        id = FileHelper.ReadString(steam, ref bytes);
        size = FileHelper.ReadInt(steam);
    }
}
