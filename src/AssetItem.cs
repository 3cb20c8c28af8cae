/*
 * Holds manifest entries: AssetItem records a relative path, a size in bytes and an optional
 * checksum for one downloadable file, while CheckElement pairs a numeric id with a checksum.
 */
using UnityEngine;

public class AssetItem 
{
	public string	_relaPath; //资源相对路径
	public uint		_checksum; //资源校验码（CRC32）
	public int		_size;	   //资源大小
	public AssetItem(string path, uint checksum, int size) 
	{
		_relaPath = path;
		_checksum = checksum;
		_size = size;
	}
	public AssetItem(string path, int size) 
	{
		_relaPath = path;
		_size = size;
	}
}

public struct CheckElement 
{
    public uint _id;
    public uint _checksum;
    public CheckElement(uint id, uint checksum) 
    {
        _id = id;
        _checksum = checksum;
    }
}
