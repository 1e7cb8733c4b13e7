// Stand-in for the Unity engine's textures, render textures, Graphics.Blit and Sprite: sizes, settings and pixel arrays kept; nothing is drawn.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        private int m_Width, m_Height;
        private Color[] m_Pixels;

        protected Texture() { }
        internal Texture(int width, int height) { m_Width = width; m_Height = height; }

        public int width => m_Width;
        public int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal Color[] Pixels => m_Pixels ??= new Color[m_Width * m_Height];
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; }

        private Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { format = textureFormat; }

        /// <summary>Copies a block from the active render texture (black where there is none) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    bool inside = from != null && sx >= 0 && sy >= 0 && sx < from.width && sy < from.height;
                    Pixels[dy * width + dx] = inside ? from.Pixels[sy * from.width + sx] : Color.black;
                }
        }

        public void Apply() { }
        /// <summary>
        /// The miplevel argument is ignored and every level gives the full-size pixels, while Unity
        /// returns the smaller array of that mip.
        /// </summary>
        public Color[] GetPixels(int miplevel = 0) => (Color[])Pixels.Clone();
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        private RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height)
        {
            this.depth = depth;
            this.format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool autoGenerateMips { get; set; } = true;
    }

    public static class Graphics
    {
        /// <summary>Binds the source as the material's _MainTex and makes dest the active target, as Unity does before drawing.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            // No pixels are written here, so a later ReadPixels copies the old contents of dest
            // rather than the source rendered through the material as in Unity.
            mat.SetTexture("_MainTex", source);
            RenderTexture.active = dest;
        }
    }

    public sealed class Sprite : Object { }
}
