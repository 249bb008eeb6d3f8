// Stand-in for the Unity engine's Material, Shader and Graphics. A material holds the properties
// set on it (color is "_Color", mainTexture "_MainTex"); Shader.Find answers a shader of that
// name; Graphics.Blit draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        Shader()
        {
        }

        // The shader of that name (one instance per name).
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (s_shaders)
            {
                // Any name gets a shader here, made on first request; Unity's Shader.Find returns
                // null when no shader of that name exists.
                if (!s_shaders.TryGetValue(name, out Shader s))
                {
                    s = new Shader();
                    s.name = name;
                    s_shaders[name] = s;
                }
                return s;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; }
            set { m_offsets["_MainTex"] = value; }
        }

        public Vector2 mainTextureScale
        {
            get { return m_scales.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.one; }
            set { m_scales["_MainTex"] = value; }
        }

        // Nothing reads float properties back here.
        public void SetFloat(string name, float value)
        {
        }

        // A colour not set is white.
        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return m_colors.TryGetValue(name, out Color c) ? c : Color.white;
        }

        public void SetTexture(string name, Texture value)
        {
            m_textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_textures.TryGetValue(name, out Texture t) ? t : null;
        }

        void CopyPropertiesFromMaterial(Material mat)
        {
            m_colors = new Dictionary<string, Color>(mat.m_colors);
            m_textures = new Dictionary<string, Texture>(mat.m_textures);
            m_offsets = new Dictionary<string, Vector2>(mat.m_offsets);
            m_scales = new Dictionary<string, Vector2>(mat.m_scales);
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }
}
