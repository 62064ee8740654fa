// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): plain pixel arrays; EncodeToPNG writes a real PNG of them.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        internal Color[] pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        protected Texture(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        internal void Fill(Color c) { Array.Fill(pixels, c); }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderTextureFormat format { get; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : base(width, height)
        {
            this.depth = depth;
            this.format = format;
        }
        /// <summary>
        /// Allocates nothing and always returns true, since the pixel array already exists from the
        /// constructor; in Unity this creates the texture on the GPU.
        /// </summary>
        public bool Create() { return true; }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; }

        /// <summary>
        /// The mip chain flag is ignored and the format only recorded, since pixels are always held
        /// as Color values, unlike Unity, which stores them in the chosen format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { format = textureFormat; }

        // Copies a block of the active render texture (black where there is none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    bool inside = from != null && sx >= 0 && sy >= 0 && sx < from.width && sy < from.height;
                    pixels[dy * width + dx] = inside ? from.pixels[sy * from.width + sx] : Color.black;
                }
        }
        /// <summary>
        /// Does nothing, since reads and encoding use the pixel array directly; in Unity, Apply
        /// uploads changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // An 8-bit RGBA PNG, top row first (texture rows run bottom to top), stored in one zlib IDAT chunk.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f));
                }
            }
            MemoryStream idat = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            byte[] n = new byte[4];
            BigEndian(n, 0, (uint)data.Length); s.Write(n);
            s.Write(body);
            BigEndian(n, 0, Crc32(body)); s.Write(n);
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
