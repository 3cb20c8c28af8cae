/*
 * Draws a string as a row of textured quads, one per character, each taken from an atlas sprite
 * named by an optional prefix plus that character. Property setters and the material swap call
 * MarkAsChanged, which sets the local processing flag and the base change flag. OnFill then
 * rebuilds the geometry from the current text, spacing and atlas. OnInit copies the atlas material
 * and forces the widget size to one by one.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshText : UIWidget {
    public UIAtlas uiAtlas;

    [SerializeField]
    private float mXfloat = 0f;

    [HideInInspector]
    [SerializeField]
    private Material mMat;

    [SerializeField]
    string mTextType = "d";

    [SerializeField]
    string mText = string.Empty;

    bool mShouldBeProcessed = true;



    public string TextType { get { return mTextType; } set { mTextType = value; MarkAsChanged(); } }

    public string Text { get { return mText; } set { mText = value; MarkAsChanged(); } }

    public float Xfloat { get { return mXfloat; } set { mXfloat = value; MarkAsChanged(); } } 

    bool shouldBeProcessed { 
        get { 
            return mShouldBeProcessed; 
        } 
        set {
            // Setting true also raises the base change flag; setting false clears only the local
            // flag.
            if (value) {
                mChanged = true;
                mShouldBeProcessed = true;
            } else {
                mShouldBeProcessed = false;
            }
        }
    }



    Vector2 WidgetSize {
        // The assigned value is ignored, so the widget is always one by one and the drawn size
        // comes from the sprites in OnFill.
        set {
            width = 1;
            height = 1;
        }
    }

    public override void MarkAsChanged() {
        shouldBeProcessed = true;
        base.MarkAsChanged();
    }

    protected override void OnInit() {
        base.OnInit();
        if (uiAtlas != null)
            mMat = uiAtlas.spriteMaterial;
        WidgetSize = Vector2.one;

    }


    public override Shader shader {
        get {
            return Shader.Find("Unlit/Transparent Colored");
        }
        set { }
    }

    public override Material material {
        get { return mMat; }
        set {
            if (mMat != value) {
                // The widget leaves its panel while it still holds the old material, then
                // MarkAsChanged redraws it with the new one.
                RemoveFromPanel();
                mMat = value;
                MarkAsChanged();

            }
        }
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvlist, BetterList<Color32> cols) {
        if (uiAtlas == null)
            return;

        int len = Text.Length;
        float spacing = mXfloat;

        // Each character gets four vertices, so an empty string gives empty arrays and nothing is
        // appended.
        Vector3[] vertices = new Vector3[len << 2];
        Vector2[] uvs = new Vector2[vertices.Length];
        Texture tex = uiAtlas.texture;
        Color32[] colors = new Color32[vertices.Length];
        int top = 0;
        int quadCount = 0;
        float x = 0;
        float w = 1;
        for (int i = 0; i < vertices.Length; i += 4) {
            // i is always a multiple of four, so top is always 1 and each quad spans y from 0 up
            // to the sprite height.
            top = (i + 1) % 2;

            string spriteName = string.Empty;
            if (TextType != string.Empty) {
                spriteName = TextType + Text[i / 4];
            } else {
                spriteName = Text[i / 4] + "";
            }

            UISpriteData sprite = uiAtlas.GetSprite(spriteName);
            // A missing sprite ends the method before anything is appended, so the whole string
            // draws nothing.
            if (sprite == null) {
                return;
            }

           
            int spriteHeight = sprite.height;
            int spriteWidth = sprite.width;
            w = spriteWidth * 1f / spriteHeight;

            // Positions are in units of sprite height. Example: two characters with a 10x20 sprite
            // and spacing 2 give a first x of -(8*2/20)/2 = -0.4, so the edges are -8 and 2. The
            // second glyph starts at 0.1-0.1 = 0, so its edges are 0 and 10, overlapping the first
            // by the spacing.
            if (i == 0) {
                quadCount = vertices.Length >> 2;
                x = (x - (spriteWidth - spacing) * quadCount * (1f / spriteHeight)) / 2;
            } else {
                x -= spacing * (1f / spriteHeight);
            }

            vertices[i] = new Vector3(x, top) * spriteHeight;

            vertices[i + 1] = new Vector3(x, top - 1) * spriteHeight;

            x += w;
            vertices[i + 2] = new Vector3(x, top - 1) * spriteHeight;
            vertices[i + 3] = new Vector3(x, top) * spriteHeight;

            colors[i] = color;
            colors[i + 1] = color;
            colors[i + 2] = color;
            colors[i + 3] = color;

            // The sprite's inner region is sampled with its borders trimmed, and the UVs follow
            // the vertex order top-left, bottom-left, bottom-right, top-right.
            Rect uv = new Rect(
                sprite.x + sprite.borderLeft,
                sprite.y + sprite.borderTop,
                sprite.width - sprite.borderLeft - sprite.borderRight,
                sprite.height - sprite.borderBottom - sprite.borderTop
            );

            uv = NGUIMath.ConvertToTexCoords(uv, tex.width, tex.height);
            uvs[i] = new Vector2(uv.xMin, uv.yMax);
            uvs[i + 1] = new Vector2(uv.xMin, uv.yMin);
            uvs[i + 2] = new Vector2(uv.xMax, uv.yMin);
            uvs[i + 3] = new Vector2(uv.xMax, uv.yMax);
        }
        // Copying starts only after every character has found its sprite.
        for (int i = 0; i < vertices.Length; i++) {
            verts.Add(vertices[i]);
        }
        for (int i = 0; i < uvs.Length; i++) {
            uvlist.Add(uvs[i]);
        }
        for (int i = 0; i < colors.Length; i++) {
            cols.Add(colors[i]);
        }
    }
}
