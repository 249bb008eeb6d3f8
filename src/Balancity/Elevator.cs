using UnityEngine;

namespace Balancity
{
    public class Elevator : BaseBlock
    {
        [Header("Elevator")]
        public GameObject m_elevatorBoxPrefab;
        public Vector2[] m_movementWaypoints;
        private GameObject m_elevatorBox;
        public float m_elevatorBoxSpeed = 1.0f;

        public override BlockType GetBlockType()
        {
            return BlockType.Elevator;
        }

        /// <summary>
        /// The car starts at the block's position and rotation and then follows the waypoints
        /// relative to this block's transform.
        /// </summary>
        protected new void Start()
        {
            if(m_isDummy)
            {
                return;
            }
            // Parallel and relative very easy, world up and world rot
            // We dont want floors rotated, so we dont give support for it
            base.Start();

            m_elevatorBox = Instantiate(m_elevatorBoxPrefab, transform.position, transform.rotation);
            MonoSingleton<GroundTransportationManager>.Instance.RegisterVehicle(m_elevatorBox, m_elevatorBoxSpeed, m_movementWaypoints, transform, 0.0f, 45.0f);
        }

        protected new void OnDestroy()
        {
            if(m_isDummy)
            {
                return;
            }
            // In case we exit unity and mainloop is destroyed.
            // We cant remove the vehicle from the mainloop since data is destroyed now,
            // and we destroy the vehicle from here, so we need to put a check instead

            // In the case we destroy the elevator block and not the game, we unregister and destroy this
            if(m_elevatorBox != null && MonoSingleton<GroundTransportationManager>.Instance)
            {
                MonoSingleton<GroundTransportationManager>.Instance.UnregisterVehicle(m_elevatorBox);
                Destroy(m_elevatorBox);
            }

            // Regular stuff
            base.OnDestroy();
        }
    }
}
