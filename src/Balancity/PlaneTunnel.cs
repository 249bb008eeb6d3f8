/*
 * Tunnel block that gives PlaneManager its plane spawn delay and a prefab drawn at random from
 * m_airplanePrefab.
 */
using UnityEngine;

namespace Balancity
{
    public class PlaneTunnel : BaseBlock
    {
        [HeaderAttribute("Plane Tunnel")]
        [SerializeField]
        float m_airplaneSpawnTime = 2.0f;
        
        [SerializeField]
        GameObject[] m_airplanePrefab = null;

        public float GetAirplaneSpawnTime()
        {
            return m_airplaneSpawnTime;
        }

        public GameObject GetAirplanePrefab()
        {
            // The integer Random.Range excludes the upper bound, so the index always lies inside a
            // non-empty array.
            int ind = UnityEngine.Random.Range( 0, m_airplanePrefab.Length );
            return m_airplanePrefab[ind];
        }

        public override BlockType GetBlockType()
        {
            return BlockType.PlaneTunnel;
        }
    }
}
