// Stand-in for the Unity engine's Texture, Texture2D, TextureFormat, RenderTexture and
// ImageConversion. Nothing is drawn: the screen that ReadPixels reads is blank (opaque black), and
// EncodeToJPG encodes a texture's pixels as a real JPEG through the JpegLibrary package.
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using JpegLibrary;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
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
        // Row by row from the bottom, each pixel's red, green and blue.
        internal readonly byte[,,] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(width, 0);
            m_height = Math.Max(height, 0);
            m_pixels = new byte[m_height, m_width, 3];
        }

        // Copies the screen's source rect to the texture at (destX, destY), as far as it fits.
        // The stand-in renders nothing, so the screen is black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < m_height; y++)
            {
                for (int x = 0; x < (int)source.width && destX + x < m_width; x++)
                {
                    m_pixels[destY + y, destX + x, 0] = m_pixels[destY + y, destX + x, 1] = m_pixels[destY + y, destX + x, 2] = 0;
                }
            }
        }

        // Uploads the pixels to the graphics card: nothing to do here.
        public void Apply()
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
    }

    public class RenderTexture : Texture
    {
    }

    public static class ImageConversion
    {
        // The texture as a baseline JPEG (top row first), at the quality given (1 to 100).
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            var encoder = new JpegEncoder();
            encoder.SetQuantizationTable(JpegStandardQuantizationTable.ScaleByQuality(JpegStandardQuantizationTable.GetLuminanceTable(JpegElementPrecision.Precision8Bit, 0), quality));
            encoder.SetQuantizationTable(JpegStandardQuantizationTable.ScaleByQuality(JpegStandardQuantizationTable.GetChrominanceTable(JpegElementPrecision.Precision8Bit, 1), quality));
            encoder.SetHuffmanTable(true, 0, JpegStandardHuffmanEncodingTable.GetLuminanceDCTable());
            encoder.SetHuffmanTable(false, 0, JpegStandardHuffmanEncodingTable.GetLuminanceACTable());
            encoder.SetHuffmanTable(true, 1, JpegStandardHuffmanEncodingTable.GetChrominanceDCTable());
            encoder.SetHuffmanTable(false, 1, JpegStandardHuffmanEncodingTable.GetChrominanceACTable());
            encoder.AddComponent(1, 0, 0, 0, 1, 1);
            encoder.AddComponent(2, 1, 1, 1, 1, 1);
            encoder.AddComponent(3, 1, 1, 1, 1, 1);
            encoder.SetInputReader(new PixelReader(tex));
            var output = new ArrayBufferWriter<byte>();
            encoder.SetOutput(output);
            encoder.Encode();
            return output.WrittenSpan.ToArray();
        }

        // Hands the encoder 8x8 blocks of Y, Cb or Cr samples, the edge pixels repeated past the
        // texture's border.
        sealed class PixelReader : JpegBlockInputReader
        {
            readonly Texture2D m_texture;

            public PixelReader(Texture2D texture)
            {
                m_texture = texture;
            }

            public override int Width
            {
                get { return m_texture.width; }
            }

            public override int Height
            {
                get { return m_texture.height; }
            }

            public override void ReadBlock(ref short blockRef, int componentIndex, int x, int y)
            {
                for (int row = 0; row < 8; row++)
                {
                    // The JPEG's rows go from the top; the texture's from the bottom.
                    int pixelY = m_texture.height - 1 - Math.Min(y + row, m_texture.height - 1);
                    for (int column = 0; column < 8; column++)
                    {
                        int pixelX = Math.Min(x + column, m_texture.width - 1);
                        float r = m_texture.m_pixels[pixelY, pixelX, 0], g = m_texture.m_pixels[pixelY, pixelX, 1], b = m_texture.m_pixels[pixelY, pixelX, 2];
                        float sample = componentIndex == 0 ? 0.299f * r + 0.587f * g + 0.114f * b
                            : componentIndex == 1 ? 128f - 0.168736f * r - 0.331264f * g + 0.5f * b
                            : 128f + 0.5f * r - 0.418688f * g - 0.081312f * b;
                        Unsafe.Add(ref blockRef, row * 8 + column) = (short)Math.Round(sample);
                    }
                }
            }
        }
    }
}
