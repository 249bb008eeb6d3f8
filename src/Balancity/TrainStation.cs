/*
 * A block that spawns a train on the platform beneath it. On Start it destroys itself if that
 * platform is missing or cannot have a train. Otherwise it builds a two-point track along the top
 * of the platform's box collider and registers a randomly chosen train prefab with
 * GroundTransportationManager. On destroy it unregisters and destroys that train.
 */
using UnityEngine;

namespace Balancity
{
    public class TrainStation : BaseBlock
    {
        public override BlockType GetBlockType()
        {
            return BlockType.TrainStation;
        }

        protected void Start()
        {
            if (m_isDummy)
                return;

            base.Start();

            Platform platform = MonoSingleton<MainLoop>.Instance.GetPlatformUnderPos(transform.position);
            if (platform == null || platform.CanHaveTrain() == false)
            {
                GameObject.Destroy(gameObject);
                return;
            }

            BoxCollider2D platformCollider = platform.GetComponent<BoxCollider2D>();
            if (platformCollider == null)
                return;

            // The track ends are inset by half the train length. For example, a collider 10 wide
            // with m_trainSizeX 2 gives halfX 4.
            float halfX = (platformCollider.size.x - m_trainSizeX) * 0.5f;
            float halfY = platformCollider.size.y * 0.5f;

            Vector2[] points = new Vector2[2];
            // The points are in the platform's local space: its collider's top edge, centered on
            // the collider offset. The platform transform is passed along with them.
            points[0].Set(platformCollider.offset.x - halfX, platformCollider.offset.y + halfY );
            points[1].Set(platformCollider.offset.x + halfX, platformCollider.offset.y + halfY );

            // Random.Range with int arguments excludes the upper bound, so any array index can be
            // chosen.
            GameObject newTrainPrefab = m_trainPrefabs[UnityEngine.Random.Range(0, m_trainPrefabs.Length)];
            m_train = GameObject.Instantiate(newTrainPrefab, transform.position, Quaternion.identity);
            MonoSingleton<GroundTransportationManager>.Instance.RegisterVehicle(m_train, m_trainSpeed, points, platform.transform, 0.5f, 45.0f);
        }

        protected void OnDestroy()
        {
            if (m_isDummy)
                return;

            // A station destroyed during Start, or one with no collider, has no train to clean up.
            if (m_train)
            {
                if(MonoSingleton<GroundTransportationManager>.HasInstance())
                    MonoSingleton<GroundTransportationManager>.Instance.UnregisterVehicle(m_train);

                GameObject.Destroy(m_train);
            }

            base.OnDestroy();
        }

        public GameObject[] m_trainPrefabs;
        public float m_trainSpeed = 4.0f;
        public float m_trainSizeX = 2.0f;
        private GameObject m_train;
    }
}
