/*
 * Editor-created data asset holding one achievement's per-store identifiers and a step count; its
 * ID property exposes only the Google Play identifier.
 */
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "Achievement", menuName = "BalancityData/Achievement")]
    public class Achievement : ScriptableObject
    {
        // Platform specific IDs
        [Header("Platform specific IDs")]
        [SerializeField]
        private string m_googlePlayId = null;

        [SerializeField]
        private string m_itunesStoreId = null;

        public int m_stepsToGet;

        public Achievement()
        { }

        public string ID
        {
            get { return m_googlePlayId; }
        }
    }
}
