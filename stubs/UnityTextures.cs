// Stand-in for Unity's textures and sprites: textures hold their pixels (bottom row first, as in
// Unity), render textures are copies in memory, and EncodeToPNG writes a real PNG. There is no GPU.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, ARGB32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum SpriteMeshType { FullRect }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { sRGB }
    public enum RenderMode { ScreenSpaceOverlay }

    public class Texture : Object
    {
        internal Color[] m_pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// textureFormat and mipChain are ignored: pixels are kept as Color values and there are no
        /// mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public void SetPixels(Color[] colors) => colors.CopyTo(m_pixels, 0);

        /// <summary>
        /// Apply does nothing here, as the pixels already live in the array; in Unity it uploads
        /// them to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        // Reads from the active render texture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    m_pixels[(destY + y) * width + destX + x] = from.m_pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ignores depth, format and readWrite, where Unity may
        /// reuse a pooled one; ReleaseTemporary here frees nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// The pixel array is copied as is, with no scaling, where Unity scales the source to fill
        /// dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => source.m_pixels.CopyTo(dest.m_pixels, 0);
    }

    public static class ScreenCapture
    {
        // No renderer: the screen is blank.
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(1920, 1080, TextureFormat.RGBA32, false);
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public float pixelsPerUnit { get; private set; }
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// pivot, extrude and meshType are dropped.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }

    public static class ImageConversion
    {
        // An 8-bit RGBA PNG, top row first.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                // Each row starts with filter type 0.
                var row = new byte[1 + 4 * tex.width];
                for (int y = tex.height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < tex.width; x++)
                    {
                        Color c = tex.m_pixels[y * tex.width + x];
                        row[1 + 4 * x] = Byte(c.r);
                        row[2 + 4 * x] = Byte(c.g);
                        row[3 + 4 * x] = Byte(c.b);
                        row[4 + 4 * x] = Byte(c.a);
                    }
                    z.Write(row);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BinaryPrimitives.WriteUInt32BigEndian(header, (uint)tex.width);
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)tex.height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        private static void Chunk(MemoryStream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            var number = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(number, (uint)data.Length);
            png.Write(number);
            png.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(number, Crc32.HashToUInt32(body));
            png.Write(number);
        }
    }
}
