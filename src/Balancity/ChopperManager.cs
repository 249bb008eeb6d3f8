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
            throw new System.NotImplementedException();
        }
    }
}
