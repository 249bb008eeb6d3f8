using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Sends the matching station's helicopter to a tapped target.
    /// </summary>
    public class ChopperManager : MonoSingleton<ChopperManager>
    {
        /// <summary>
        /// True when the tap hit a target on the mask.
        /// </summary>
        public bool CheckForChopperTargetTap(Vector3 worldPos, LayerMask mask)
        {
            int hitCount = Physics2D.OverlapPointNonAlloc(worldPos, m_results, mask.value);
            if (hitCount == 0)
            {
                return false;
            }

            for (int i = 0; i < hitCount; i++)
            {
                ChopperTarget target = m_results[i].GetComponent<ChopperTarget>();
                if (target != null)
                {
                    SendChopper(target);
                }
            }
            return true;
        }

        private void SendChopper(ChopperTarget target)
        {
            throw new System.NotImplementedException();
        }

        private Collider2D[] m_results = new Collider2D[5];
    }
}
