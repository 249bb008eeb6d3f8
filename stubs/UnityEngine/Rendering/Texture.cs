// Stand-in for the Unity engine's Texture, Texture2D, TextureFormat and RenderTexture. Nothing is
// drawn: a Texture2D has a size and no pixels.
using System;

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

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(width, 0);
            m_height = Math.Max(height, 0);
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
}
