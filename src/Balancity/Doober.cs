/*
 * Animates a "+credits" reward popup in three stages driven from Update by m_stage: it grows from
 * a tiny scale along m_inScaleAnimation while drifting upward, keeps drifting for m_showDuration,
 * then flies in a straight line toward a screen point. On arrival it grants its credits once to
 * both ProgressionManager and MainLoop and plays the pickup clip. Set places the popup and stores
 * the reward. Every stage is timed from m_startTime with unscaled time, so the animation keeps
 * running when Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsarex;

namespace Balancity
{
    public class Doober : MonoBehaviour
    {
        private Vector3 m_wStart;
        private Vector3 m_uiEnd;
        /// <summary>
        /// Current phase: 0 grows, 1 floats, and any other value flies to the target. Each phase
        /// change also resets m_startTime.
        /// </summary>
        private int m_stage;
        private float m_startTime;
        public float m_duration = 1.0f;
        public float m_growDuration = 1.0f;
        public float m_showDuration = 1.0f;

        public AnimationCurve m_inScaleAnimation;
        public Animation m_animationController;
        public AnimationClip m_OnPickupAnimation;

        public Text m_textRef;

        public float m_floatSpeed = 1.0f;

        /// <summary>
        /// Guards against paying twice: whichever of Update or OnDestroy grants the credits first
        /// sets it.
        /// </summary>
        private bool m_deliveredPrize = false;

        private int m_credits;

        // Use this for initialization
        void Start()
        {
            m_startTime = Time.unscaledTime;
            transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        }

        public void Set(Vector3 wStart, Vector3 uiEnd, int credits)
        {
            m_startTime = Time.unscaledTime;
            m_wStart = wStart;
            m_uiEnd = uiEnd;
            m_stage = 0;
            transform.position = m_wStart;

            m_credits = credits;
            JALVIRIATools.UIChangeUIText(m_textRef, "+" + credits);
        }

        // Update is called once per frame
        void Update()
        {
            // grow
            if (m_stage == 0)
            {
                float dt = Time.unscaledTime - m_startTime;
                // A zero m_growDuration makes perc infinite or NaN, and both fail the < 1 test, so
                // the grow phase ends at once.
                float perc = dt / m_growDuration;
                if (perc < 1.0f)
                {
                    Vector3 init = new Vector3(0.01f, 0.01f, 0.01f);
                    // Scale runs from 0.01 to 1 as the curve goes from 0 to 1; for example, a
                    // curve value of 0.5 gives 0.01 + 0.99 * 0.5 = 0.505.
                    transform.localScale = init + ((Vector3.one - init) * m_inScaleAnimation.Evaluate(perc));

                    Vector3 vPos = transform.position;
                    // Upward speed is multiplied by perc, so the drift starts at rest and reaches
                    // m_floatSpeed by the end of the grow phase.
                    vPos.y += (m_floatSpeed * Time.unscaledDeltaTime * perc);
                    transform.position = vPos;
                }
                else
                {
                    transform.localScale = Vector3.one;
                    m_startTime = Time.unscaledTime;
                    m_stage = 1;
                    m_wStart = transform.position;
                }
            }
            else if (m_stage == 1)
            {
                float dt = Time.unscaledTime - m_startTime;
                float perc = dt / m_showDuration;
                if (perc < 1.0f)
                {
                    Vector3 vPos = transform.position;
                    vPos.y += (m_floatSpeed * Time.unscaledDeltaTime);
                    transform.position = vPos;
                }
                else
                {
                    // The flight starts where the floating left off; the interpolation below runs
                    // from this point.
                    m_wStart = transform.position;
                    m_startTime = Time.unscaledTime;
                    m_stage = 2;
                }
            }
            else
            {
                float dt = Time.unscaledTime - m_startTime;
                float perc = dt / m_duration;

                if (perc < 1.0f)
                {
                    Camera cam = MonoSingleton<CameraController>.Instance.GetComponent<Camera>();

                    // Converted every frame, so the destination follows the camera as it moves;
                    // the z of m_uiEnd sets the distance in front of the camera.
                    Vector3 worldTarget = cam.ScreenToWorldPoint(m_uiEnd);

                    // Linear interpolation by elapsed fraction: at perc 0.25 the popup is a
                    // quarter of the way from m_wStart to the target.
                    Vector3 newPos = m_wStart + (worldTarget - m_wStart) * perc;

                    transform.position = newPos;

                }
                else if(!m_deliveredPrize)
                {
                    // Set before paying, so later frames in this phase skip both branches.
                    m_deliveredPrize = true;
                    MonoSingleton<ProgressionManager>.Instance.AddCredits(m_credits);
                    MonoSingleton<MainLoop>.Instance.AddCredits(m_credits);

                    m_animationController.Play(m_OnPickupAnimation.name);
                }
            }

        }


        public void TerminateDoober()
        {
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Pays the reward if the flight never finished, so credits are not lost when the popup
            // is destroyed early.
            if (!m_deliveredPrize)
            {
                MonoSingleton<ProgressionManager>.Instance.AddCredits(m_credits);
                MonoSingleton<MainLoop>.Instance.AddCredits(m_credits);
                m_deliveredPrize = true;
            }
        }
    }

}
