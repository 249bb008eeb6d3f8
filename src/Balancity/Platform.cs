/*
 * Represents a surface that blocks stand on; it is registered with MainLoop in Start and
 * unregistered on destroy. It answers whether it suits trains, whether it is tilted past an angle,
 * and where a point on its top lies. It also shakes the camera when bodies hit it.
 */
using UnityEngine;

namespace Balancity
{
    public class Platform : MonoBehaviour
    {
        /// <summary>
        /// One-slot buffer reused by every raycast, so only the nearest hit is kept and no array is
        /// allocated per call.
        /// </summary>
        private RaycastHit2D[] m_hitResult = new RaycastHit2D[1];

        private Collider2D m_collider;
        private Transform m_transform;

        protected void Start()
        {
            MonoSingleton<MainLoop>.Instance.RegisterPlatform(this);

            m_collider = GetComponent<Collider2D>();

            m_transform = transform;
        }

        public bool CanHaveTrain()
        {
            return m_collider.GetType() == typeof(BoxCollider2D);
        }

        public bool IsMoreRotatedThan(float thresholdAngle)
        {
            float angle = m_transform.rotation.eulerAngles.z;

            // eulerAngles.z lies between 0 and 360, so angles above 180 are mapped to negative
            // tilts. For example, 350 becomes -10, which is not more rotated than a 15 degree
            // threshold.
            if (angle > 180)
            {
                angle -= 360;
            }
            else if (angle < -180)
            {
                angle += 360;
            }
            if (angle < -thresholdAngle || angle > thresholdAngle)
            {
                return true;
            }
            return false;
        }

        public bool GetRandomPositionOverPlatform(out Vector2 resultPos, bool exactlyOver = false)
        {
            Bounds bounds = m_collider.bounds;

            float centerX = bounds.center.x;
            float centerY = bounds.center.y;

            float sizeX = bounds.size.x;
            float sizeY = bounds.size.y;

            // Keeps x within 40% of the width from the centre, while y sits on the top edge of the
            // bounds. For example, a width of 10 gives x between the centre minus 4 and the centre
            // plus 4.
            float random = Random.Range(-sizeX*0.4f, sizeX * 0.4f);

            Vector2 floatingPosOverPlatform = new Vector2(centerX + random, centerY+sizeY*0.5f);

            if (!exactlyOver)
            {
                resultPos = floatingPosOverPlatform;
                return true;
            }
            else
            {
                return GetExactPositionOverPlatform(out resultPos, floatingPosOverPlatform);
            }
        }

        public bool GetExactPositionOverPlatform(out Vector2 resultPos, Vector2 floatingPosOverPlatform)
        {
            // Casts along gravity and only against this object's layer. If another collider on
            // that layer is hit first, the method returns false.
            int hits = Physics2D.RaycastNonAlloc(floatingPosOverPlatform, Physics2D.gravity, m_hitResult, 1000000, 1 << gameObject.layer);

            if (hits == 0)
            {
                resultPos = new Vector2();
                return false;
            }

            if(m_hitResult[0].collider.gameObject != gameObject)
            {
                resultPos = new Vector2();
                return false;
            }

            resultPos = m_hitResult[0].point;
            return true;
        }

        protected void OnDestroy()
        {
            if (MonoSingleton<MainLoop>.HasInstance())
            {
                MonoSingleton<MainLoop>.Instance.UnRegisterPlatform(this);
            }
        }

        void OnCollisionEnter2D(Collision2D col)
        {

            CameraController cameraController = Camera.main.GetComponent<CameraController>();

            if(col.rigidbody != null)
            {
                // The shake amount is the kinetic energy from relative velocity, half the mass
                // times the speed squared; for example, mass 2 at speed 3 gives 9.
                cameraController.BuildingHitShake(0.5f * col.rigidbody.mass * col.relativeVelocity.sqrMagnitude);
            }
        }
    }
}
