using System;

/// <summary>
/// 版本	
/// </summary>
public class VersionString {
	public VersionString() {}
	public int BigVersion { get; set; }
	public int MiddleVersion { get; set; }
	public int SmallVersion { get; set; }
    public int ResVersion { get; set; }
    public static VersionString CreateVersion(string verStr)
    {
        string[] verArray = verStr.Split('.');
        Log.Assert(verArray.Length == 4, "Error Version Format : " + verStr);
        return new VersionString {
            BigVersion = Int32.Parse(verArray[0]),
            MiddleVersion = Int32.Parse(verArray[1]),
            SmallVersion = Int32.Parse(verArray[2]),
            ResVersion = Int32.Parse(verArray[3])
		};
    }
}
