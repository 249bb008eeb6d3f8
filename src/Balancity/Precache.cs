/*
 * Holds an array of prefab references on an object that persists across scene loads.
 */
using UnityEngine;

namespace Balancity
{
    public class Precache : MonoBehaviour
    {
        public GameObject[] m_precachePrefabs;

        private void Awake()
        {
            transform.parent = null;
            DontDestroyOnLoad(this.gameObject);
        }
    }
}
