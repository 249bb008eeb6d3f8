/*
 * Drives one plane through a small state machine: it flies in toward a target tunnel, boards there
 * for a set time, then flies off, or it crashes into blocks or is shot down and falls.
 * StartArrival must be called first, because it caches the Transform, collider and Rigidbody2D
 * that every later step uses. UpdatePlaneState is ticked from outside, and physics trigger
 * callbacks detect contacts and switch state. Each transition is reported to PlaneManager, and
 * whenever the heading changes the velocity is re-derived from it by UpdateOrientationAndVelocity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{



    public class Airplane : MonoBehaviour
    {
        /// <summary>
        /// Exploding lasts one tick: StartExploding deactivates the object and the next
        /// UpdatePlaneState destroys it. Falling keeps the plane active and turning toward
        /// m_fallingAngle until it leaves the level.
        /// </summary>
        enum State
        {
            Arriving,
            Boarding,
            Departing,
            Falling,
            Exploding
        }

        [SerializeField]
        float m_speed = 8;
        [SerializeField]
        float m_avoidRotationSpeed = 120;
        [SerializeField]
        float m_avoidingAngle = 90f;
        [SerializeField]
        float m_fallingAngle = -45f;
        [SerializeField]
        LayerMask m_collisionMask;


        [SerializeField]
        float m_boardingTime = 2f;

        /// <summary>
        /// Shared scratch buffer for both overlap queries; it holds at most 10 hits, and further
        /// overlaps are not reported.
        /// </summary>
        Collider2D[] m_colliders = new Collider2D[10];

        /// <summary>
        /// Offset of the look-ahead box that UpdateFlying uses to spot towers. It is added to the
        /// position without rotation, while the box itself, of size m_avoidTestSize, is rotated by
        /// m_angle.
        /// </summary>
        [SerializeField]
        Vector3 m_avoidTestPos;
        [SerializeField]
        Vector2 m_avoidTestSize;

        [SerializeField]
        float m_flyingAngle;
        [SerializeField]
        AudioClip m_arriveAudioClip;
        [SerializeField]
        AudioClip m_explosionAudioClip;

        [SerializeField]
        GameObject m_airplaneExplosion;

        [SerializeField]
        float m_shockwaveRadius = 8;

        [SerializeField]
        float m_shockwaveMagnitude = 40f;

        Transform m_transform;
        Rigidbody2D m_rigidBody2d;
        BoxCollider2D m_collider;

        State m_state;
        Vector3 m_speedVector;

        /// <summary>
        /// Heading in degrees around Z. At 0 the plane moves along +X at m_speed, since
        /// m_speedVector is (m_speed, 0, 0) in local space.
        /// </summary>
        float m_angle;

        PlaneTunnel m_targetTunnel;

        float m_timer;

        /// <summary>
        /// Reused list of the non-tunnel blocks overlapped in one trigger check; each gets a fire
        /// started before the plane explodes.
        /// </summary>
        List<BaseBlock> m_blocksCrashed = new List<BaseBlock>();

        /// <summary>
        /// Sets the initial velocity from m_angle, which starts at 0, so a new plane starts moving
        /// along its local +X.
        /// </summary>
        public void StartArrival(PlaneTunnel targetTunnel)
        {

            m_speedVector = new Vector3(m_speed, 0, 0);
            m_transform = GetComponent<Transform>();
            m_collider = GetComponent<BoxCollider2D>();
            m_rigidBody2d = GetComponent<Rigidbody2D>();
            m_targetTunnel = targetTunnel;
            m_state = State.Arriving;
            AudioManager.Instance.PlayClip2d(m_arriveAudioClip);            
            UpdateOrientationAndVelocity();
            PlaneManager.Instance.NotifyPlaneEvent(this, PlaneManager.PlaneEvent.EnterLevel);
        }

        /// <summary>
        /// Zeroes velocity and parents the plane to the tunnel so it moves with it while m_timer
        /// counts toward m_boardingTime.
        /// </summary>
        void StartBoarding()
        {
            m_state = State.Boarding;
            m_rigidBody2d.velocity = Vector3.zero;
            m_transform.parent = m_targetTunnel.transform;
            PlaneManager.Instance.NotifyPlaneEvent(this, PlaneManager.PlaneEvent.ArriveToPlaneTunnel);
        }

        /// <summary>
        /// Unparents the plane and restores its velocity from the unchanged m_angle.
        /// </summary>
        void StartDeparting()
        {
            m_state = State.Departing;
            m_transform.parent = null;
            UpdateOrientationAndVelocity();
            PlaneManager.Instance.NotifyPlaneEvent(this, PlaneManager.PlaneEvent.DepartFromPlaneTunnel);
        }


        void CreateExplosion()
        {
            AudioManager.Instance.PlayClip2d(m_explosionAudioClip);
            var explosion = Instantiate(ScenarioBasics.Instance.GetBlockExplosionFX(), transform.position, Quaternion.identity);
            GameObject.Destroy(explosion, 2);
            BaseBlock.Shockwave(m_transform.position, m_shockwaveRadius, m_shockwaveMagnitude);
        }

        /// <summary>
        /// Deactivating at once stops further triggers and rendering; destroying the object is left
        /// to the next UpdatePlaneState.
        /// </summary>
        void StartExploding()
        {
            CreateExplosion();
            gameObject.SetActive(false);
            m_state = State.Exploding;
            PlaneManager.Instance.NotifyPlaneEvent(this, PlaneManager.PlaneEvent.Crashed);
        }

        /// <summary>
        /// Unlike exploding, the plane stays active; UpdateFalling then turns it toward
        /// m_fallingAngle.
        /// </summary>
        void StartFalling()
        {
            CreateExplosion();
            m_state = State.Falling;
            PlaneManager.Instance.NotifyPlaneEvent(this, PlaneManager.PlaneEvent.Killed);
        }

        /// <summary>
        /// Runs only while flying. It re-queries an unrotated box of the collider's size at the
        /// plane's position against m_collisionMask. Boarding needs the target tunnel while
        /// arriving, with the plane's x at or past the tunnel's x and the heading within 10 degrees
        /// of level: m_angle 8 boards, 12 does not.
        /// </summary>
        void OnTriggerStay2D()
        {
            if (m_state != State.Arriving && m_state != State.Departing)
            {
                return;
            }

            var colCount = Physics2D.OverlapBoxNonAlloc(m_transform.position, m_collider.size, 0, m_colliders, m_collisionMask.value);
            if (colCount > 0)
            {
                m_blocksCrashed.Clear();
                for (int i = 0; i < colCount; i++)
                {
                    var collider = m_colliders[i];
                    var baseBlock = collider.GetComponent<BaseBlock>();
                    if (baseBlock != null)
                    {
                        var planeTunnel = baseBlock as PlaneTunnel;
                        if (planeTunnel != null)
                        {
                            // Any tunnel, even one that is not the target, discards the blocks
                            // collected so far, and the break skips the later ones, so this check
                            // causes no crash.
                            m_blocksCrashed.Clear();
                            if (m_state == State.Arriving && planeTunnel == m_targetTunnel)
                            {
                                if (m_transform.position.x >= planeTunnel.transform.position.x && Mathf.Abs(m_angle) < 10)
                                {
                                    StartBoarding();
                                }
                            }
                            break;
                        }
                        else
                        {
                            m_blocksCrashed.Add(baseBlock);
                        }
                    }

                }

                // Reached with blocks only when no tunnel was among the hits; every such block
                // catches fire, then the plane explodes.
                if(m_blocksCrashed.Count > 0)
                {
                    foreach(var block in m_blocksCrashed)
                    {
                        FireMgr.Instance.StartFireAtBlock(block);
                    }
                    StartExploding();
                }
            }

         
        }

        /// <summary>
        /// Returns false exactly when the plane's GameObject was destroyed during this call, either
        /// after exploding or on leaving the level.
        /// </summary>
        public bool UpdatePlaneState(LinkedList<BaseBlock> tunnels, LinkedList<BaseBlock> towers)
        {
            switch (m_state)
            {
                case State.Exploding:
                    Destroy(gameObject);
                    return false;
                case State.Arriving:
                case State.Departing:
                    return UpdateFlying(towers);
                case State.Boarding:
                    UpdateBoarding();
                    break;
                case State.Falling:
                    return UpdateFalling();
            }

            return true;
        }

        /// <summary>
        /// Accumulates scaled time; with m_boardingTime 2, departure happens on the first frame
        /// whose total exceeds 2 seconds.
        /// </summary>
        void UpdateBoarding()
        {
            m_timer += Time.deltaTime;

            if (m_timer > m_boardingTime)
            {
                StartDeparting();
            }

        }

        /// <summary>
        /// Out of level means past the right limit (y of m_horizontalLimits) or below the bottom (x
        /// of m_verticalLimits). ExitLevel is reported before the destroy.
        /// </summary>
        private bool RemoveIfOutOfLevel()
        {
            if (m_transform.position.x > CameraController.Instance.m_horizontalLimits.y || m_transform.position.y < CameraController.Instance.m_verticalLimits.x)
            {
                PlaneManager.Instance.NotifyPlaneEvent(this, PlaneManager.PlaneEvent.ExitLevel);
                Destroy(gameObject);
                return true;
            }
            return false;
        }

        bool UpdateFalling()
        {
            if(RemoveIfOutOfLevel())
                return false;

            // Turns at most m_avoidRotationSpeed degrees per second: at 120, going from 0 to -45
            // takes 0.375 s.
            m_angle = Mathf.MoveTowardsAngle(m_angle, m_fallingAngle, m_avoidRotationSpeed * Time.deltaTime);
            
            UpdateOrientationAndVelocity();

            return true;
        }

        bool UpdateFlying(LinkedList<BaseBlock> towers)
        {
            if (RemoveIfOutOfLevel())
                return false;
            
            // Avoidance is skipped entirely when the towers list is empty; otherwise the
            // look-ahead box decides.
            if (towers.Count > 0)
            {
                var worldAvoidTestPos = (Vector2)(m_transform.position + m_avoidTestPos);
                var needToUpdate = false;
                var notCollidingWithTowers = true;
                var colCount = Physics2D.OverlapBoxNonAlloc(worldAvoidTestPos, m_avoidTestSize, m_angle, m_colliders, m_collisionMask.value);
                if (colCount > 0)
                {
                    for (int i = 0; i < colCount; i++)
                    {
                        var collider = m_colliders[i];
                        var baseBlock = collider.GetComponent<BaseBlock>();
                        if (baseBlock != null)
                        {
                            var planeTunnel = baseBlock as PlaneTunnel;
                            if (planeTunnel == null)
                            {
                                notCollidingWithTowers = false;
                                break;
                            }


                        }
                    }
                }


                // With an obstacle ahead, the plane climbs toward m_avoidingAngle (90, straight
                // up, by default). With a clear path and the nose up, it returns toward
                // m_flyingAngle three times faster: 360 degrees per second with the default 120. A
                // heading of 0 or below is left unchanged while clear.
                if (!notCollidingWithTowers)
                {
                    m_angle = Mathf.MoveTowardsAngle(m_angle, m_avoidingAngle, m_avoidRotationSpeed * Time.deltaTime);
                    needToUpdate = true;
                }
                else if (m_angle > 0)
                {
                    m_angle = Mathf.MoveTowardsAngle(m_angle, m_flyingAngle, 3f * m_avoidRotationSpeed * Time.deltaTime);
                    needToUpdate = true;
                }

                if (needToUpdate)
                {
                    UpdateOrientationAndVelocity();
                }
            }
            return true;
        }

        /// <summary>
        /// The local speed vector is rotated into world space: at angle 90 and speed 8 the velocity
        /// is (0, 8). TransformVector also applies the transform's scale.
        /// </summary>
        void UpdateOrientationAndVelocity()
        {
            m_transform.rotation = Quaternion.Euler(0, 0, m_angle);
            m_rigidBody2d.velocity = m_transform.TransformVector(m_speedVector);
        }

        /// <summary>
        /// Starts falling from whatever state the plane is in, since StartFalling makes no state
        /// check.
        /// </summary>
        public void Kill()
        {
            StartFalling();
        }

    }

}
