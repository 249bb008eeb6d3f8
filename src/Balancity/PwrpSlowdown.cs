/*
 * Slows the scene while it has life. OnStartPowerup lowers MainLoop's SceneTimeFactor, turns on
 * the camera's grayscale effect, slows the music, locks state saving and raises the static
 * sUsingSlowDown flag. OnUpdatePowerup drains the fill bar until life runs out. OnEndPowerup
 * undoes each of those steps. It resets life when life is used up, stores the remaining life, and
 * returns true only in that case.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class PwrpSlowdown : Powerup
    {
        // Tweakable
        public float m_sceneTimeFactor = 0.05f;

        [Header("Pwrp Slowdown Options")]
        public GameObject m_fill;
        bool m_active;
        Image m_fillSprite;

        /// <summary>
        /// Static, so other code can see whether slowdown is running without a reference to this
        /// instance.
        /// </summary>
        public static bool sUsingSlowDown = false;

        // Protected:
        protected void Start()
        {
            base.Start();
            m_fillSprite = m_fill.GetComponent<Image>();
            m_fillSprite.fillAmount = RemainingLife / m_totalLife;
            m_fillSprite.color = new Color(0f, 1f, 0f, 1f);
        }

        public override bool IsPowerupActive()
        {
            return m_active;
        }

        public override bool OnUpdatePowerup(float dt)
        {
            if (RemainingLife > 0)
            {
                float fillValue = RemainingLife / m_totalLife;
                m_fillSprite.fillAmount = fillValue;
                return true;
            }
            else
            {
                m_fillSprite.fillAmount = 1;
                return false;
            }
        }

        protected override void OnStartPowerup()
        {
            // With the default 0.05 the scene runs at one twentieth of its normal speed.
            MonoSingleton<MainLoop>.Instance.SceneTimeFactor = m_sceneTimeFactor;

            GameOverGrayscale gray = Camera.main.GetComponent<GameOverGrayscale>();
            if (gray)
            {
                gray.enabled = true;
                gray.m_magnitude = 1.0f;
            }

            MonoSingleton<AudioManager>.Instance.SlowDownMusic(0.25f, 0.25f);

            // Paired with UnlockStateSave in OnEndPowerup.
            MonoSingleton<MainLoop>.Instance.LockStateSave();
            m_active = true;
            m_fillSprite.color = new Color(0f, 1f, 0f, 1f);

            sUsingSlowDown = true;
        }

        protected override bool OnEndPowerup()
        {
            sUsingSlowDown = false;

            MonoSingleton<MainLoop>.Instance.SceneTimeFactor = 1.0f;
            GameOverGrayscale gray = Camera.main.GetComponent<GameOverGrayscale>();
            if (gray)
            {
                gray.enabled = false;
                gray.m_magnitude = 0.0f;
            }

            MonoSingleton<AudioManager>.Instance.SlowDownMusic(1.0f, 0.5f);

            MonoSingleton<MainLoop>.Instance.UnlockStateSave();
            m_active = false;

            // True when life is used up. Life is then reset to full for the next use.
            bool ret = (RemainingLife <= 0.0f);
            if (ret)
            {
                ResetRemainingLife();
            }

            MonoSingleton<ProgressionManager>.Instance.SetPowerupRemainingLife(GetPowerupType(), RemainingLife);

            // White marks the power-up as not running; Start and OnStartPowerup set it green.
            m_fillSprite.color = new Color(1f, 1f, 1f, 1f);
            return ret;
        }

        public override EPowerupType GetPowerupType()
        {
            return EPowerupType.SlowDown;
        }
    }

}
