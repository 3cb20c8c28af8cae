/// <summary>
/// Holds the settings for fetching one file over HTTP: URL, relative path, CRC checksum, file type,
/// timeout in seconds, minimum read size and an optional hashtable of extra arguments. The
/// constructor picks a default timeout from the file type when none is given.
/// </summary>
public class HttpTask
{
	private const float	SIMPLE_TIMEOUT                 	= 200f; // timeout by second( 0 - inf )
	private const float APK_TIMEOUT                    = 1200f;
	
	public	    string  _url                           { get; set; }     // url
	public      string  _relaPath                      { get; set; }     // path
	public      uint    _checksum                      { get; set; }     // crc the file.
	public      float   _timeout                       { get; set; }     // timeout in(s)  (default)
	public      int     _minReadSize                   { get; set; }     // min read data when fetch data.
	public      EHttpFileType     _type                        { get; set; }     // file type.
	public System.Collections.Hashtable _args          { get; set; }

   	public HttpTask(string szURL, string szPath, uint checksum, EHttpFileType fileType = EHttpFileType.HFT_SIMPLE, float nTimeout = 0)
	{
		_url = szURL;
		_relaPath = szPath;
		_checksum = checksum;
		_type = fileType;
		_timeout = nTimeout;
		_args = null;
		_minReadSize = 0;

		// A timeout of 0 means use the type's default. For example, HFT_APK with nTimeout 0 gets
		// 1200 seconds, while types other than SIMPLE and APK stay at 0.
		if(_timeout == 0f){
			if(fileType == EHttpFileType.HFT_SIMPLE){
				_timeout = SIMPLE_TIMEOUT;
			}else if(fileType == EHttpFileType.HFT_APK){
				_timeout = APK_TIMEOUT;
			}
		}
	}
}
