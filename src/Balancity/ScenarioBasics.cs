using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Per-level scene settings: the height limit and record bar, the block explosion effect,
    /// height achievements and the city screenshot for sharing.
    /// </summary>
    public class ScenarioBasics : MonoSingleton<ScenarioBasics>
    {
        [SerializeField]
        private GameObject m_heightLimit = null;

        [SerializeField]
        private GameObject m_blockExplosionFX = null;

        [Header("Max height record")]
        public float m_maxHeightReachStepDuration;
        public AnimationCurve m_maxHeightAnimScale;
        public float m_maxHeightSpeed;              // Game height units per second.
        public int m_heightPerCredit;               // Must be above 0.

        public GameObject GetHeightLimit()
        {
            throw new System.NotImplementedException();
        }

        public GameObject GetBlockExplosionFX()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Places, scales and fades the record bar; called every frame.
        /// </summary>
        public void UpdateHeightMaxBar(Vector3 worldPos, Vector3 scale, Color color)
        {
            throw new System.NotImplementedException();
        }

        public void CheckHeightAchievements(int height)
        {
            throw new System.NotImplementedException();
        }

        public void SharePicture()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Screen rect of the city.
        /// </summary>
        public Rect GetScreenshotRect()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Reads the rect into the texture and writes it as a JPG to path.
        /// </summary>
        public void TakeScreenshot(Texture2D target, Rect rect, string path)
        {
            throw new System.NotImplementedException();
        }
    }
}
