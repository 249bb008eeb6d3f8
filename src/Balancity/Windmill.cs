/*
 * A power block whose wheel spins once the block reaches full scale. Each call to
 * UpdateWindmillState advances a state machine. In Idle it waits for localScale.x to reach 1. In
 * Started it spins and checks whether the block tilts past m_breakAngle. In Broken the detached
 * wheel keeps spinning and falls under gravity until it drops below y = -100 and is destroyed.
 */
using UnityEngine;

namespace Balancity
{
    public class Windmill : EnergyBlock
    {
        [Header("Windmill")]
        public float m_wheelRotationSpeed;
        public Transform m_wheelTransform;

        private float m_currentWheelAngle;
        /// <summary>
        /// Tilt in degrees beyond which the windmill breaks.
        /// </summary>
        private float m_breakAngle = 30.0f;

        enum State { Idle, Started, Broken, Vanished }
        private Vector3 m_fallingVelocity;
        /// <summary>
        /// The wheel position from the last rotation step, used to estimate the wheel's velocity
        /// when it breaks.
        /// </summary>
        private Vector3 m_lastWheelPos;

        private State m_state;

        public override BlockType GetBlockType()
        {
            return BlockType.Windmill;
        }

        public void UpdateWindmillState()
        {
            switch (m_state)
            {
                case State.Idle: CheckStartMotor(); break;
                case State.Started: CheckBroken(); UpdateRotation(); break;
                case State.Broken: UpdateRotation(); UpdateFalling(); break;
            }
        }

        void UpdateRotation()
        {
            m_currentWheelAngle += m_wheelRotationSpeed * Time.deltaTime;
            // Keeps the angle within (-180, 180]. For example, 185 becomes -175.
            if (m_currentWheelAngle > 180.0f)
            {
                m_currentWheelAngle -= 360.0f;
            }

            // Rotating around Vector3.back makes positive speeds turn clockwise when viewed from
            // the front.
            m_wheelTransform.rotation = Quaternion.AngleAxis(m_currentWheelAngle, Vector3.back);
            m_lastWheelPos = m_wheelTransform.position;
        }

        private void UpdateFalling()
        {
            Vector2 gravity = Physics2D.gravity * Time.deltaTime;
            // This is plain Euler integration: gravity is added to the velocity, then the velocity
            // moves the position.
            m_fallingVelocity += new Vector3(gravity.x, gravity.y, 0);

            m_wheelTransform.position = m_wheelTransform.position + m_fallingVelocity * Time.deltaTime;

            if (m_wheelTransform.position.y < -100.0f)
            {
                Object.Destroy(m_wheelTransform.gameObject);
                m_state = State.Vanished;
            }
        }

        void CheckStartMotor()
        {
            // This waits until the block has grown to full size on x before spinning.
            if (transform.localScale.x >= 1.0f)
            {
                m_state = State.Started;
            }
        }

        void CheckBroken()
        {
            if (IsMoreRotatedThan(m_breakAngle))
            {
                BreakWindmill();
            }
        }

        void BreakWindmill()
        {
            m_state = State.Broken;
            // The fall starts from the wheel's last measured speed, capped at 6 units per second.
            // For example, 0.2 units moved in a 0.02 s frame gives 10, which is clamped to 6.
            m_fallingVelocity = (m_wheelTransform.position - m_lastWheelPos) / Time.deltaTime;
            if (m_fallingVelocity.magnitude > 6.0f)
            {
                m_fallingVelocity = m_fallingVelocity.normalized * 6.0f;
            }
            // Unparenting lets the wheel fall independently of the block. Power output is removed
            // as well.
            m_wheelTransform.parent = null;

            DestroyPowerOutput();
        }
    }
}
