using System.IO;

public struct AssetHeader
{
    public string name;
    public int id;
    public int size;
    public int totalSize;
    public int depCount;

    public void Save(Stream steam)
    {
        FileHelper.WriteString(steam, name);
        FileHelper.WriteInt(steam, id);
        FileHelper.WriteInt(steam, size);
        FileHelper.WriteInt(steam, totalSize);
        FileHelper.WriteInt(steam, depCount);
    }

    /// <summary>
    /// Fields are read in exactly the order Save writes them. Reorder both together, or existing
    /// pack files will be misread.
    /// </summary>
    public void Load(Stream steam, ref byte[] bytes)
    {
        name = FileHelper.ReadString(steam, ref bytes);
        id = FileHelper.ReadInt(steam);
        size = FileHelper.ReadInt(steam);
        totalSize = FileHelper.ReadInt(steam);
        depCount = FileHelper.ReadInt(steam);
    }
}
