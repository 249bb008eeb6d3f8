using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Fades the smog clouds in step with the number of power plants.
    /// </summary>
    public class SmogManager : MonoSingleton<SmogManager>
    {
        [SerializeField]
        private List<SpriteRenderer> m_clouds;

        private int m_powerPlantCount;                              // Current number of power plant blocks.
        private int m_lastPowerPlantCount;                          // Last recorded number of power plant blocks, to track changes.
        private float m_currentOpacity;                             // Current opacity of the clouds.
        private float m_startOpacity;                               // Starting opacity before transition.
        [SerializeField]
        private float m_transitionDuration = 0.1f;                   // Duration of the opacity transition.
        private float m_targetOpacity;                              // Target opacity after transition.
        private float m_fadeTimer;                                  // Timer to track fade progress.
        private bool m_cloudsActivated;                             // Flag to check if clouds are activated.
        [SerializeField]
        private float m_maxOpacity = 0.9f;                          // Maximum opacity achieved.
        private Coroutine m_fadeRoutine;                            // Not currently used.
        private Color m_baseColor;                                  // Cached base color of the cloud sprites.

        protected override void SingletonAwake()
        {
            m_lastPowerPlantCount = 0;
            m_powerPlantCount = 0;
            // Clouds start hidden until a power plant makes the target opacity go above zero.
            ActivateClouds(false);
            m_baseColor = m_clouds.Count > 0 ? m_clouds[0].color : Color.white;
        }

        private void ActivateClouds(bool activate)
        {
            foreach (var cloud in m_clouds)
            {
                cloud.gameObject.SetActive(activate);
            }
            m_cloudsActivated = activate;
        }

        void Update()
        {
            if (MonoSingleton<LevelConfig>.Instance.m_smogEnabled)
            {
                UpdatePowerPlantCount();
                UpdateFade();
            }
        }

        private void UpdatePowerPlantCount()
        {
            m_powerPlantCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(BlockType.PowerPlant);
            if (m_powerPlantCount != m_lastPowerPlantCount)
            {
                // Example: max 0.9 and factor 3 give 0.3 per plant, and 3 or more plants give 0.9.
                // m_clouds must not be empty, since it reads cloud 0.
                m_targetOpacity = (m_maxOpacity / MonoSingleton<LevelConfig>.Instance.m_smogPowerPlantFactor) * Mathf.Min(m_powerPlantCount, MonoSingleton<LevelConfig>.Instance.m_smogPowerPlantFactor); // Opacity grows with the power plants, up to the cap
                m_fadeTimer = 0f;
                m_currentOpacity = m_clouds[0].color.a;
                m_startOpacity = m_currentOpacity;                  // Record the current opacity as the starting point for the fade.
                m_lastPowerPlantCount = m_powerPlantCount;
            }
        }

        private void UpdateFade()
        {
            if (m_currentOpacity != m_targetOpacity)
            {
                float normalizedTime = m_fadeTimer / m_transitionDuration;
                m_currentOpacity = Mathf.Lerp(m_startOpacity, m_targetOpacity, normalizedTime);

                // When the normalized time exceeds or equals 1, the transition is complete.
                if (normalizedTime >= 1f)
                {
                    m_currentOpacity = m_targetOpacity;
                }

                foreach (var cloud in m_clouds)
                {
                    // Preserve the base color and apply the new alpha.
                    m_baseColor.a = m_currentOpacity;
                    cloud.color = m_baseColor;
                }

                // Enable clouds if opacity is above 0, disable if 0.
                ActivateClouds(m_currentOpacity > 0);

                // Advances by the frame time, so the fade lasts m_transitionDuration at any frame
                // rate.
                m_fadeTimer += Time.deltaTime;
            }
        }

    }
}
