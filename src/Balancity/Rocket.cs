/*
 * Sits attached to its parent until m_timeToLaunch seconds after Start, then detaches and turns on
 * its particles, audio and PointEffector2D. While flying, engine power grows linearly, the rocket
 * turns back toward upright faster as power grows, and its velocity is damped and pushed along its
 * own up axis. The effector's force grows with engine power. Above m_destroyHeight it unlocks the
 * rocket achievement, reports a completed level to telemetry and destroys itself.
 */
using UnityEngine;

namespace Balancity
{
    public class Rocket : MonoBehaviour
    {
        // Tweakables
        public float m_timeToLaunch = 10.0f;
        public float m_enginePowerAccel = 0.1f;
        public float m_rotationSpeed = 10.0f;
        public float m_velocityDampingFactor = 0.3f;
        public float m_destroyHeight = 1000.0f;
        public float m_forceMagnitude = 10.0f;

        public GameObject m_particles;
        public GameObject m_audio;
        public Achievement m_rocketAchievement;

        float m_launchTimer;

        enum State
        {
            WaitToLaunch,
            Flying
        };

        State m_state = State.WaitToLaunch;
        Transform m_transform;
        PointEffector2D m_effector;
        float m_enginePower=0;

        Vector3 m_velocityVec;
        Vector3 m_enginePowerVec;

        // Protected:

        protected void Start()
        {
            // An absolute launch time, compared against Time.time in Update.
            m_launchTimer = Time.time + m_timeToLaunch;
            m_transform = transform;
            m_effector = GetComponent<PointEffector2D>();
        }

        protected void Update()
        {
            switch (m_state)
            {
                case State.WaitToLaunch:
                    if (m_launchTimer <= Time.time)
                    {
                        // Detaching stops the rocket from moving with its former parent.
                        m_transform.parent = null;
                        m_state = State.Flying;
                        m_particles.SetActive(true);
                        m_audio.SetActive(true);
                        m_effector.enabled = true;
                    }
                    break;

                case State.Flying:

                    // Power grows by m_enginePowerAccel per second, so with 0.1 it reaches 1 after
                    // 10 s of flight.
                    m_enginePower += m_enginePowerAccel * Time.deltaTime;

                    m_transform.rotation = Quaternion.RotateTowards(m_transform.rotation, Quaternion.identity, m_rotationSpeed * m_enginePower * Time.deltaTime);
                    m_enginePowerVec.Set(0, m_enginePower, 0);
                    // Frame-rate-scaled damping. At 60 fps with 0.3, velocity is multiplied by
                    // 0.995 each frame.
                    m_velocityVec *= (1.0f - m_velocityDampingFactor * Time.deltaTime);
                    // Thrust is along the rocket's local up, so it tilts the path until rotation
                    // returns to upright.
                    m_velocityVec += m_transform.TransformDirection(m_enginePowerVec) * Time.deltaTime;
                    m_transform.position += m_velocityVec * Time.deltaTime;
                    m_effector.forceMagnitude = m_enginePower * m_forceMagnitude;
                    if (m_transform.position.y >= m_destroyHeight)
                    {
                        MonoSingleton<ProgressionManager>.Instance.UnlockAchievement(m_rocketAchievement);
                        Balancity.Services.Telemetry.LevelCompleted(0);
                        Destroy(gameObject);
                    }
                    break;
            }
        }

        protected void OnDestroy()
        {

        }
    }

}
