using System;
using System.IO;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Per-level scene settings: the height limit and record bar, the block explosion effect,
    /// height achievements and the city screenshot for sharing.
    /// </summary>
    public class ScenarioBasics : MonoSingleton<ScenarioBasics>
    {
        /// <summary>
        /// An achievement unlocked once the city's max height reaches m_height.
        /// </summary>
        [Serializable]
        public class HeightAchievement
        {
            public int m_height;                        // Game height units, as shown in the HUD.
            public Achievement m_achievement;
        }

        [SerializeField]
        private GameObject m_heightLimit = null;

        [SerializeField]
        private GameObject m_blockExplosionFX = null;   // Prefab with a ParticleSystemRenderer.

        [SerializeField]
        private HeightAchievement[] m_heightAchievements = new HeightAchievement[0];

        [SerializeField]
        private GameObject m_sharePicturePanelPrefab = null;    // The SharePicturePanel.

        [Header("Max height record")]
        [SerializeField]
        private SpriteRenderer m_heightMaxBar = null;   // The record bar.

        public float m_maxHeightReachStepDuration;
        public AnimationCurve m_maxHeightAnimScale;
        public float m_maxHeightSpeed;              // Game height units per second.
        public int m_heightPerCredit;               // Must be above 0.

        public GameObject GetHeightLimit()
        {
            return m_heightLimit;
        }

        public GameObject GetBlockExplosionFX()
        {
            return m_blockExplosionFX;
        }

        /// <summary>
        /// Places, scales and fades the record bar; called every frame.
        /// </summary>
        public void UpdateHeightMaxBar(Vector3 worldPos, Vector3 scale, Color color)
        {
            Transform bar = m_heightMaxBar.transform;
            bar.position = worldPos;
            bar.localScale = scale;
            m_heightMaxBar.color = color;
        }

        /// <summary>
        /// Called about once a second; unlocking an unlocked achievement does nothing.
        /// </summary>
        public void CheckHeightAchievements(int height)
        {
            foreach (HeightAchievement a in m_heightAchievements)
            {
                if (height >= a.m_height)
                {
                    MonoSingleton<ProgressionManager>.Instance.UnlockAchievement(a.m_achievement);
                }
            }
        }

        /// <summary>
        /// Opens the share panel, which takes the picture.
        /// </summary>
        public void SharePicture()
        {
            MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(m_sharePicturePanelPrefab);
        }

        /// <summary>
        /// Screen rect of the city: the camera frames it, so the whole screen.
        /// </summary>
        public Rect GetScreenshotRect()
        {
            return new Rect(0, 0, Screen.width, Screen.height);
        }

        /// <summary>
        /// Reads the rect into the texture and writes it as a JPG to path.
        /// </summary>
        public void TakeScreenshot(Texture2D target, Rect rect, string path)
        {
            target.ReadPixels(rect, 0, 0);
            target.Apply();
            File.WriteAllBytes(path, target.EncodeToJPG());
        }
    }
}
