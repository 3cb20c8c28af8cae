// Stand-in for the Unity engine's rendering objects (no renderer is rebuilt): Camera, Renderer,
// Material, Shader, Texture, Texture2D and TextAsset hold their values only.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;

        public float depth { get; set; }

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>The enabled cameras on active objects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                return PlayerLoop.SceneObjects.Where(go => go.activeInHierarchy)
                    .SelectMany(go => go.components.OfType<Camera>())
                    .Where(c => c.enabled && !c.destroyed).ToArray();
            }
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Texture mainTexture { get; set; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Returns a new Shader for any name, while Unity returns null when no shader has that
            // name.
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }
    }
}
