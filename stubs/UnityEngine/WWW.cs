// Stand-in for the Unity engine's WWW and AssetBundle. WWW loads file://, jar:file:// (the package's
// assets are the StreamingAssets folder) and http:// URLs in the background. A bundle here is the
// stand-in's own plain format, not the engine's: the file is its main asset's bytes, and Load reads
// them as lines "<name>/<child path> [ComponentType ...]".
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient s_http = new HttpClient();
        private volatile bool _done;
        private byte[] _bytes;
        private string _error;
        private AssetBundle _bundle;

        public WWW(string url)
        {
            Task.Run(() => Load(url));
        }

        public bool isDone { get { return _done; } }

        /// <summary>Null on success, else a short message.</summary>
        public string error { get { return _error; } }

        public byte[] bytes { get { return _bytes; } }

        public string text { get { return _bytes == null ? string.Empty : Encoding.UTF8.GetString(_bytes); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && _bytes != null)
                {
                    _bundle = new AssetBundle(_bytes);
                }
                return _bundle;
            }
        }

        /// <summary>Sized from the PNG header; null for other data.</summary>
        public Texture2D texture
        {
            get
            {
                if (_bytes == null || _bytes.Length < 24 || _bytes[1] != 'P' || _bytes[2] != 'N' || _bytes[3] != 'G')
                {
                    return null;
                }
                // Only reads the width and height from the PNG header and decodes no pixels, and
                // JPEG data gives null, while Unity decodes both PNG and JPEG.
                return new Texture2D(BigEndian(16), BigEndian(20));
            }
        }

        private int BigEndian(int at)
        {
            return (_bytes[at] << 24) | (_bytes[at + 1] << 16) | (_bytes[at + 2] << 8) | _bytes[at + 3];
        }

        public static string EscapeURL(string s, Encoding e)
        {
            return HttpUtility.UrlEncode(s, e);
        }

        /// <summary>
        /// Does nothing, while Unity's Dispose stops a running download and frees its data.
        /// </summary>
        public void Dispose()
        {
        }

        private void Load(string url)
        {
            try
            {
                if (url == null)
                {
                    _error = "URL is null";
                }
                else if (url.StartsWith("jar:file:"))
                {
                    // jar:file://<package>!/assets/<path>; the package is a file, so it ends in no slash.
                    int assets = url.IndexOf("!/assets/");
                    string package = url.Substring(4, assets - 4);
                    if (package.EndsWith("/"))
                    {
                        _error = "Cannot open package " + package;
                    }
                    else
                    {
                        ReadFile(LocalPath(package) + "/StreamingAssets/" + url.Substring(assets + 9));
                    }
                }
                else if (url.StartsWith("file:"))
                {
                    ReadFile(LocalPath(url));
                }
                else if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using (HttpResponseMessage response = s_http.GetAsync(url).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            _bytes = response.Content.ReadAsByteArrayAsync().Result;
                        }
                        else
                        {
                            _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                else
                {
                    _error = "Unsupported URL: " + url;
                }
            }
            catch (Exception ex)
            {
                Exception inner = ex;
                while (inner.InnerException != null)
                {
                    inner = inner.InnerException;
                }
                SocketException socket = inner as SocketException;
                if (socket != null && socket.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    _error = "Cannot connect to host";
                }
                else if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData))
                {
                    _error = "Cannot resolve host";
                }
                else
                {
                    _error = inner.Message;
                }
            }
            finally
            {
                _done = true;
            }
        }

        private static string LocalPath(string fileUrl)
        {
            return "/" + fileUrl.Substring("file:".Length).TrimStart('/');
        }

        private void ReadFile(string path)
        {
            if (File.Exists(path))
            {
                _bytes = File.ReadAllBytes(path);
            }
            else
            {
                _error = "Couldn't open file " + path;
            }
        }
    }

    public class AssetBundle : Object
    {
        private readonly byte[] _data;

        internal AssetBundle(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Each read gives a new TextAsset over the whole file, while Unity returns the bundle's
        /// one main asset.
        /// </summary>
        public Object mainAsset { get { return new TextAsset(_data); } }

        /// <summary>Builds the GameObject tree named so, outside the scene; null when no line starts with the name.</summary>
        public Object Load(string name)
        {
            GameObject root = null;
            foreach (string line in Encoding.UTF8.GetString(_data).Split('\n'))
            {
                string[] parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || (parts[0] != name && !parts[0].StartsWith(name + "/")))
                {
                    continue;
                }
                if (root == null)
                {
                    root = new GameObject(name, false);
                }
                Transform node = root.transform;
                foreach (string part in parts[0].Split('/').Skip(1))
                {
                    Transform child = node.FindChild(part);
                    if (child == null)
                    {
                        child = new GameObject(part, false).transform;
                        child.parent = node;
                    }
                    node = child;
                }
                foreach (string typeName in parts.Skip(1))
                {
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                    if (type == null)
                    {
                        Debug.LogError("AssetBundle: no component type " + typeName);
                        continue;
                    }
                    node.gameObject.AddComponent(type);
                }
            }
            return root;
        }

        /// <summary>
        /// Does nothing, while Unity frees the bundle and, given true, also destroys the objects
        /// loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
