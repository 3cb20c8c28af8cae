// Stand-in for NGUI, the UI kit: widgets keep their values and there is no renderer. Setting a
// UILabel's text prints "<object path>: <text>", which is how the screen is read.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [HideInInspector]
    public UIDrawCall drawCall;

    protected bool mChanged = true;

    public int width { get; set; } = 100;

    public int height { get; set; } = 100;

    public Color color { get; set; } = Color.white;

    public virtual Shader shader { get; set; }

    public virtual Material material { get; set; }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
        MarkAsChanged();
    }

    public virtual void MarkAsChanged()
    {
        mChanged = true;
    }

    protected virtual void OnInit()
    {
    }

    protected void Start()
    {
        OnInit();
    }

    public void RemoveFromPanel()
    {
        drawCall = null;
    }

    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }
}

public class UILabel : UIWidget
{
    private string _text = string.Empty;

    public string text
    {
        get { return _text; }
        set
        {
            _text = value;
            Console.WriteLine("{0}: {1}", gameObject.Path(), value);
        }
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture { get; set; }
}

public class UIProgressBar : MonoBehaviour
{
    /// <summary>
    /// Stores any float, while NGUI clamps the value to 0..1 and moves the bar's foreground.
    /// </summary>
    public float value { get; set; }
}

/// <summary>
/// Empty here, while NGUI's UIButton changes its target's colour on hover and press.
/// </summary>
public class UIButton : MonoBehaviour
{
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    /// <summary>
    /// Always manualHeight here, while NGUI derives the active height from the root's scaling style
    /// and the screen height.
    /// </summary>
    public int activeHeight { get { return manualHeight; } }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }
}

public class UIDrawCall : MonoBehaviour
{
    public int renderQueue;
}

public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
}

public class UIAtlas : MonoBehaviour
{
    public Material spriteMaterial;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public Texture texture { get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; } }

    public UISpriteData GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }
}

public class BetterList<T>
{
    private readonly List<T> _items = new List<T>();

    public int size { get { return _items.Count; } }

    public T this[int i] { get { return _items[i]; } }

    public void Add(T item)
    {
        _items.Add(item);
    }
}

public static class NGUIMath
{
    /// <summary>A rect in pixels to 0..1 texture coordinates, y flipped (pixel rows run down).</summary>
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0)
        {
            return rect;
        }
        return new Rect(rect.x / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
    }
}
