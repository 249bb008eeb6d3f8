/*
 * Advances the state of each windmill in the list it is given once per call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
    public class WindmillManager : MonoSingleton<WindmillManager>
    {
        public void UpdateWindmillState(LinkedList<BaseBlock> blockList )
        {
            foreach (BaseBlock block in blockList)
            {
                // The direct cast throws if any block in the list is not a Windmill.
                Windmill windmill = (Windmill)block;
                windmill.UpdateWindmillState();
            }
        }
    }
}
