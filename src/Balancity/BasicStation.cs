using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Station that owns at most one helicopter, created on Start and destroyed along with the
    /// station.
    /// </summary>
    public class BasicStation : BaseBlock
    {
        public GameObject m_chopperPrefab;
        private Chopper m_chopper;

        public Chopper GetChopper()
        {
            return m_chopper;
        }

        /// <summary>
        /// Uses new, not override, so Unity calls this Start and base.Start has to be called by
        /// hand.
        /// </summary>
        protected new void Start()
        {
            if(m_isDummy)
            {
                return;
            }
            base.Start();

            // Spawn emergency chopper with only one difference, No wayPoint
            CreateChopper();
        }

        // Public 
        public Chopper CreateChopper()
        {
            // The existing helicopter is reused, so repeated calls never spawn a second one.
            if(m_chopper != null)
            {
                // Singleton by design, just return it
                return m_chopper;
            }

            // Spawned 2 units above the station's origin.
            Vector3 offset = new Vector3(0.0f, 2.0f);

            // Instantiate
            GameObject go = Instantiate(m_chopperPrefab, transform.position + offset, Quaternion.identity);
            Chopper chopper = go.GetComponent<Chopper>();

            // Check wrong prefab
            if (!chopper)
            {
                // With a wrong prefab the spawned object stays in the scene and is not tracked.
                return null;
            }

            chopper.Init(this);
            m_chopper = chopper;
            return chopper;
        }

        protected new void OnDestroy()
        {
            if(m_isDummy)
            {
                return;
            }
            // The helicopter is destroyed before the base cleanup runs.
            if (m_chopper != null)
            {
                Destroy(m_chopper.gameObject);
                m_chopper = null;
            }
            base.OnDestroy();
        }

        // Called form chopper itself when destroyed. No need to destroy it from there
        public void ChopperWasDestroyed()
        {
            m_chopper = null;
        }
    }
}
