// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D, RenderTexture (+ descriptor and formats) and
// UnityEngine.Rendering.TextureDimension. Nothing is drawn; a Texture2D keeps its pixels in a Color[] (row 0 at the
// bottom, as Unity), so GetPixels/SetPixels/Apply, PNG encoding and decoding (LoadImage) and JPG encoding really work.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }

        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }

        public virtual TextureDimension dimension { get { return TextureDimension.Tex2D; } }

        public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Format = textureFormat;
            m_Pixels = new Color[m_Width * m_Height];
            filterMode = FilterMode.Bilinear;
        }

        /// <summary>
        /// The linear flag is dropped here, whereas Unity uses it to mark the texture data as
        /// linear rather than sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width is read-only; use Reinitialize."); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height is read-only; use Reinitialize."); } }

        public TextureFormat format { get { return m_Format; } }
        /// <summary>
        /// Always true in this stub, whereas in Unity it becomes false once Apply is called with
        /// makeNoLongerReadable set; this stub ignores that argument.
        /// </summary>
        public bool isReadable { get { return true; } }
        /// <summary>
        /// Always 1, because the mipChain argument is ignored and only one level is kept, whereas
        /// Unity builds a full mip chain when mipChain is true.
        /// </summary>
        public int mipmapCount { get { return 1; } }

        /// <summary>
        /// Each access builds and returns a new 4x4 texture, whereas Unity hands back the same
        /// built-in texture every time.
        /// </summary>
        public static Texture2D whiteTexture { get { return Filled(Color.white); } }
        public static Texture2D blackTexture { get { return Filled(new Color(0f, 0f, 0f, 0f)); } }

        private static Texture2D Filled(Color c)
        {
            Texture2D t = new Texture2D(4, 4);
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        public Color GetPixel(int x, int y)
        {
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return m_Pixels[y * m_Width + x];
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                v %= size;
                return v < 0 ? v + size : v;
            }
            return Math.Min(Math.Max(v, 0), size - 1);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(a, b, fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        /// <summary>
        /// Unity rejects a block that reaches outside the texture, but this stub has no bounds
        /// check: an x + i past the width reads on into the next row, and a block past the last row
        /// throws IndexOutOfRangeException.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + (x + i)];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than array passed in.");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i];
        }

        /// <summary>Uploads to the GPU in Unity; here the pixel array is already the texture.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int width, int height)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Pixels = new Color[m_Width * m_Height];
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Reinitialize(width, height, format, hasMipMap); }

        /// <summary>Reads from the screen (or active render target); nothing is rendered here, so it reads opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }

        public byte[] EncodeToPNG() { return ImageCodec.EncodePng(m_Width, m_Height, m_Pixels); }

        public byte[] EncodeToJPG(int quality) { return ImageCodec.EncodeJpg(m_Width, m_Height, m_Pixels, quality); }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        /// <summary>Replaces size and pixels with the decoded PNG image; false (texture unchanged) if it cannot be decoded.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        /// <summary>
        /// The markNonReadable flag is ignored and only PNG data decodes here, whereas Unity also
        /// loads JPG data and makes the texture unreadable when markNonReadable is true.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            Color[] pixels;
            if (!ImageCodec.TryDecodePng(data, out w, out h, out pixels)) return false;
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            m_Format = TextureFormat.RGBA32;
            return true;
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            dimension = TextureDimension.Tex2D;
            volumeDepth = 1;
            msaaSamples = 1;
            sRGB = true;
            autoGenerateMips = true;
        }

        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public TextureDimension dimension { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
    }

    public class RenderTexture : Texture
    {
        private RenderTextureDescriptor m_Descriptor;
        private bool m_Created;

        public RenderTexture(RenderTextureDescriptor desc)
        {
            m_Descriptor = desc;
            m_Width = desc.width;
            m_Height = desc.height;
        }

        public RenderTexture(int width, int height, int depth) : this(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depth)) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(new RenderTextureDescriptor(width, height, format, depth)) { }

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.descriptor) { }

        public static RenderTexture active { get; set; }

        public RenderTextureDescriptor descriptor { get { return m_Descriptor; } }

        public override int width { get { return m_Width; } set { m_Width = value; m_Descriptor.width = value; } }
        public override int height { get { return m_Height; } set { m_Height = value; m_Descriptor.height = value; } }

        public override TextureDimension dimension { get { return m_Descriptor.dimension; } }

        public RenderTextureFormat format { get { return m_Descriptor.colorFormat; } set { m_Descriptor.colorFormat = value; } }
        public int depth { get { return m_Descriptor.depthBufferBits; } set { m_Descriptor.depthBufferBits = value; } }
        public bool useMipMap { get { return m_Descriptor.useMipMap; } set { m_Descriptor.useMipMap = value; } }
        public bool autoGenerateMips { get { return m_Descriptor.autoGenerateMips; } set { m_Descriptor.autoGenerateMips = value; } }

        /// <summary>
        /// This only sets a flag; no GPU resource is made as in Unity, and Release only clears the
        /// flag again.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public bool IsCreated() { return m_Created; }

        public void Release() { m_Created = false; }
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        Unknown = -1,
        None = 0,
        Any = 1,
        Tex2D = 2,
        Tex3D = 3,
        Cube = 4,
        Tex2DArray = 5,
        CubeArray = 6
    }
}
