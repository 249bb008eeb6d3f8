/*
 * Holds inspector-set milestone data. Each entry pairs a maximum height and population with an
 * achievement and the icons shown while locked and unlocked.
 */
using UnityEngine;

namespace Balancity
{
    public class MilestoneSetup : MonoBehaviour
    {
        [System.Serializable]
        public class MilestoneConfig
        {
            public int m_maxHeight;
            public int m_maxPopulation;

            public Achievement m_achievement;

            public Sprite m_lockedMilestoneIcon;
            public Sprite m_unlockedMilestoneIcon;
        }

        public MilestoneConfig[] m_milestones;
    }
}
