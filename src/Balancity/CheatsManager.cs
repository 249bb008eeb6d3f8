/*
 * Holds debug prefabs and flags for other code to read, but destroys its own game object when
 * Start runs.
 */
using UnityEngine;

namespace Balancity
{
    public class CheatsManager : MonoSingleton<CheatsManager>
    {

        public bool DebugInfoEnabled;
        public GameObject m_debugTextPrefab;
        public GameObject m_debugLinePrefab;
        public GameObject m_godModeBucket;

        void Start()
        {
            Destroy(gameObject);
        }
    }

}
