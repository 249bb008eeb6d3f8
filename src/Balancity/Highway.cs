/*
 * Highway block that, when it is not a dummy, spawns m_carCount randomly chosen car prefabs at its
 * own position. It hands the cars to GroundTransportationManager to drive along
 * m_movementWaypoints relative to this block. On destruction it unregisters and destroys them.
 */
using System;
using UnityEngine;

namespace Balancity
{
    public class Highway : BaseBlock
    {
        [HeaderAttribute("Highway")]
        public GameObject[] m_carPrefabs;
        public Vector2[] m_movementWaypoints;
        GameObject[] m_cars;

        public float m_carSpeed = 3.0f;
        public int m_carCount = 2;

        public override BlockType GetBlockType()
        {
            return BlockType.Highway;
        }

        protected void Start()
        {
            if( m_isDummy )
            {
                return;
            }
            base.Start();

            // The cars are tracked in this array, which OnDestroy walks to clean them up.
            m_cars = new GameObject[m_carCount];

            for( int i = 0; i < m_carCount; ++i )
            {
                GameObject carPrefab = m_carPrefabs[UnityEngine.Random.Range( 0, m_carPrefabs.Length )];
                m_cars[i] = GameObject.Instantiate( carPrefab, transform.position, transform.rotation );

                // Each car gets a speed between 80% and 120% of m_carSpeed and a start fraction of
                // 0.3 per index (0, 0.3, 0.6 and so on) along the first segment. Movement is
                // paused while the block tilts more than 45 degrees.
                MonoSingleton<GroundTransportationManager>.Instance.RegisterVehicle(
                        m_cars[i],
                        m_carSpeed * UnityEngine.Random.Range( 0.8f, 1.2f ),
                        m_movementWaypoints,
                        transform,
                        0.3f * i,
                        45.0f
                    );
            }

        }

        protected void OnDestroy()
        {
            if( m_isDummy )
            {
                return;
            }

            foreach( GameObject obj in m_cars )
            {
                if( obj != null )
                {
                    // The car is unregistered only if the manager still exists; it is destroyed
                    // either way.
                    if( MonoSingleton<GroundTransportationManager>.HasInstance() )
                    {
                        MonoSingleton<GroundTransportationManager>.Instance.UnregisterVehicle( obj );
                    }

                    GameObject.Destroy( obj );
                }
            }

            base.OnDestroy();
        }

    }
}
