using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Camera image effect that blends the picture to grey: m_magnitude 0 keeps the colours, 1 is
    /// fully grey. Disabled until game over or the slow-down power-up turns it on.
    /// </summary>
    public class GameOverGrayscale : MonoBehaviour
    {
        public float m_magnitude = 0f;

        private Material m_material;

        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            if (m_magnitude <= 0f)
            {
                Graphics.Blit(src, dst);
                return;
            }

            if (m_material == null)
            {
                m_material = new Material(Shader.Find("Hidden/Grayscale"));
            }
            m_material.SetFloat("_Magnitude", m_magnitude);
            Graphics.Blit(src, dst, m_material);
        }
    }
}
