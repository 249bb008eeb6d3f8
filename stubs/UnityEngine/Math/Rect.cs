// Stand-in for the Unity engine's Rect (only the members the game calls, plus the common basics).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        private float m_XMin;
        private float m_YMin;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x { get { return m_XMin; } set { m_XMin = value; } }
        public float y { get { return m_YMin; } set { m_YMin = value; } }
        public float width { get { return m_Width; } set { m_Width = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>
        /// With a negative width these edges differ from Unity, which returns x for xMin and x +
        /// width for xMax; here they give the smaller and the larger edge.
        /// </summary>
        public float xMin { get { return Mathf.Min(m_XMin, m_XMin + m_Width); } }
        public float yMin { get { return Mathf.Min(m_YMin, m_YMin + m_Height); } }
        public float xMax { get { return Mathf.Max(m_XMin, m_XMin + m_Width); } }
        public float yMax { get { return Mathf.Max(m_YMin, m_YMin + m_Height); } }

        public Vector2 min { get { return new Vector2(xMin, yMin); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
