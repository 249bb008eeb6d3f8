// Stand-in for the Unity engine's Texture, Texture2D, TextureFormat and RenderTexture. Nothing is
// drawn. A Texture2D holds RGBA pixels (allocated on first use); ReadPixels fills the area it
// reads with the main camera's background colour (the screen shows nothing else);
// EncodeToPNG writes those pixels as a real PNG; EncodeToJPG returns the same PNG bytes (no JPEG
// encoder here: the bytes are a valid image, just not JPEG-coded).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        BGRA32 = 14
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        readonly int m_width;
        readonly int m_height;
        byte[] m_rgba;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(width, 0);
            m_height = Math.Max(height, 0);
            format = textureFormat;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }

        public override int width
        {
            get { return m_width; }
            set { throw new NotSupportedException("Texture2D.width cannot be set."); }
        }

        public override int height
        {
            get { return m_height; }
            set { throw new NotSupportedException("Texture2D.height cannot be set."); }
        }

        public TextureFormat format { get; }

        byte[] Pixels
        {
            get
            {
                if (m_rgba == null)
                {
                    m_rgba = new byte[m_width * m_height * 4];
                }
                return m_rgba;
            }
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height)
            {
                return;
            }
            int i = (y * m_width + x) * 4;
            byte[] p = Pixels;
            p[i] = ToByte(color.r);
            p[i + 1] = ToByte(color.g);
            p[i + 2] = ToByte(color.b);
            p[i + 3] = ToByte(color.a);
        }

        public Color GetPixel(int x, int y)
        {
            if (m_width == 0 || m_height == 0)
            {
                return Color.clear;
            }
            x = Math.Clamp(x, 0, m_width - 1);
            y = Math.Clamp(y, 0, m_height - 1);
            int i = (y * m_width + x) * 4;
            byte[] p = Pixels;
            return new Color(p[i] / 255f, p[i + 1] / 255f, p[i + 2] / 255f, p[i + 3] / 255f);
        }

        // Reads the screen area source into the texture at (destX, destY). The screen shows
        // nothing but the main camera's background (opaque; black without a camera).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Camera cam = Camera.main;
            Color c = cam != null ? cam.backgroundColor : Color.black;
            c.a = 1f;
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + h, m_height); y++)
            {
                for (int x = Math.Max(destX, 0); x < Math.Min(destX + w, m_width); x++)
                {
                    SetPixel(x, y, c);
                }
            }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        // A PNG (8-bit RGBA, unfiltered rows, zlib-compressed) of the pixels held.
        public byte[] EncodeToPNG()
        {
            byte[] pixels = Pixels;
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] ihdr = new byte[13];
                WriteBigEndian(ihdr, 0, (uint)m_width);
                WriteBigEndian(ihdr, 4, (uint)m_height);
                ihdr[8] = 8;  // bit depth
                ihdr[9] = 6;  // RGBA
                WriteChunk(png, "IHDR", ihdr);
                using (var raw = new MemoryStream())
                {
                    using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                    {
                        int stride = m_width * 4;
                        // PNG rows run top to bottom; texture rows bottom to top.
                        for (int y = m_height - 1; y >= 0; y--)
                        {
                            z.WriteByte(0);
                            z.Write(pixels, y * stride, stride);
                        }
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        // The PNG bytes (see the file's header comment).
        public byte[] EncodeToJPG(int quality = 75)
        {
            return EncodeToPNG();
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static uint[] s_crcTable;

        static uint Crc(byte[] type, byte[] data)
        {
            if (s_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in type)
            {
                crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            foreach (byte b in data)
            {
                crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] header = new byte[4];
            WriteBigEndian(header, 0, (uint)data.Length);
            s.Write(header, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            byte[] crc = new byte[4];
            WriteBigEndian(crc, 0, Crc(typeBytes, data));
            s.Write(crc, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }
    }
}
