// Stand-in for Unity's renderers, sprites, textures, text meshes and cameras. Nothing is drawn: a
// renderer keeps what it would show (image, text, colour, sorting) and its bounds in the world.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Made with no arguments here, while Unity builds a material from a shader or another
    /// material; a colour is all this one holds.
    /// </summary>
    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Each renderer starts with a material of its own here, whereas Unity shares one material
        /// and makes the renderer's own copy on the first read of material.
        /// </summary>
        Material ownMaterial = new Material();
        bool isEnabled = true;
        string layerName = "Default";

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get { return layerName; }
            set { layerName = value; }
        }

        /// <summary>
        /// The two sorting layers of the project: Default (0) below UI (1).
        /// </summary>
        public int sortingLayerID { get { return layerName == "UI" ? 1 : 0; } }

        public Material material
        {
            get { return ownMaterial; }
            set { ownMaterial = value; }
        }

        internal void CopyMaterial()
        {
            ownMaterial = new Material { color = ownMaterial.color };
        }

        /// <summary>
        /// A zero-size box at the position here, where Unity gives the bounds of what the renderer
        /// draws.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>
        /// What the renderer shows, for the host's screen listing; null when nothing.
        /// </summary>
        internal virtual string Shows { get { return null; } }

        internal virtual float Alpha { get { return ownMaterial.color.a; } }
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask,
        VisibleOutsideMask,
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public SpriteMaskInteraction maskInteraction { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                    return base.bounds;
                Vector2 size = sprite.rect.size / sprite.pixelsPerUnit;
                Vector2 center = (sprite.rect.size / 2 - sprite.pivot) / sprite.pixelsPerUnit;
                return transform.WorldBounds(center, size);
            }
        }

        internal override string Shows { get { return sprite == null ? null : "image " + sprite.texture.name; } }

        internal override float Alpha { get { return color.a * base.Alpha; } }

        /// <summary>
        /// A sprite shown only inside a mask is hidden where no mask covers its centre.
        /// </summary>
        internal bool Masked
        {
            get
            {
                return maskInteraction == SpriteMaskInteraction.VisibleInsideMask
                    && !Object.FindObjectsOfType<SpriteMask>().Any(m => m.bounds.Contains(bounds.center));
            }
        }
    }

    /// <summary>
    /// Limits the sprites that are visible inside a mask to the area of its sprite.
    /// </summary>
    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                    return base.bounds;
                return transform.WorldBounds((sprite.rect.size / 2 - sprite.pivot) / sprite.pixelsPerUnit, sprite.rect.size / sprite.pixelsPerUnit);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                if (text == null)
                    return base.bounds;
                return transform.WorldBounds(text.LocalCenter, text.LocalSize);
            }
        }

        internal override string Shows
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                return text == null || string.IsNullOrEmpty(text.text) ? null : "text \"" + text.text.Replace("\n", "\\n") + "\"";
            }
        }

        internal override float Alpha
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                return (text == null ? 1 : text.color.a) * base.Alpha;
            }
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
    }

    /// <summary>
    /// A text drawn in the world. A line is fontSize * characterSize / 10 units high; a full-width
    /// character is as wide as a line is high, any other half as wide.
    /// </summary>
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 13;
        public float characterSize { get; set; } = 1;
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;

        float LineHeight { get { return fontSize * characterSize / 10; } }

        internal static float Width(string line, float lineHeight)
        {
            return line.Sum(c => c < 0x2E80 ? 0.5f : 1f) * lineHeight;
        }

        internal Vector3 LocalSize
        {
            get
            {
                string[] lines = (text ?? "").Split('\n');
                return new Vector3(lines.Max(l => Width(l, LineHeight)), lines.Length * LineHeight, 0);
            }
        }

        internal Vector3 LocalCenter
        {
            get
            {
                Vector3 size = LocalSize;
                int column = (int)anchor % 3;
                int row = (int)anchor / 3;
                return new Vector3(size.x / 2 - column * size.x / 2, -size.y / 2 + row * size.y / 2, 0);
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Does nothing here; Unity uploads the pixels to the graphics card.
        /// </summary>
        public void Apply() { }

        /// <summary>
        /// A real PNG of the pixels (8-bit RGBA, rows from the top).
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a })
                        raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255));
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Takes the size from a PNG's header; the pixels are not decoded.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted here, while Unity's LoadImage also reads JPG; width and
            // height are read big-endian from offsets 16 and 20, and the pixel array is remade at
            // that size.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            pixels = new Color[width * height];
            return true;
        }

        static void WriteInt(Stream s, int v)
        {
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }

        static int ReadInt(byte[] d, int at)
        {
            return d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            WriteInt(png, data.Length);
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(png, (int)~crc);
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight,
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// extrude and meshType are ignored here, since no mesh is built.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture.name,
            };
        }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Defaults to 360 here, where a new Unity camera has 5.
        /// </summary>
        public float orthographicSize = 360;

        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
            }
        }

        /// <summary>
        /// Screen pixels (origin bottom-left) to the world seen by this orthographic camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Only an orthographic camera looking along +z is handled, and its rotation is
            // ignored, unlike Unity; with orthographicSize 360 and a 720-pixel-high screen, one
            // pixel is one world unit.
            float unitsPerPixel = orthographicSize * 2 / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }

        internal Vector3 WorldToLayout(Vector3 w)
        {
            float pixelsPerUnit = Screen.height / (orthographicSize * 2);
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) * pixelsPerUnit + Screen.width / 2f, Screen.height / 2f - (w.y - c.y) * pixelsPerUnit, 0);
        }
    }

    /// <summary>
    /// A Unity 4 movie texture; kept as a type only, nothing plays through it.
    /// </summary>
    public sealed class MovieTexture : Texture { }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// Immediate-mode GUI is drawn by the renderer, which is not here.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
