/*
 * Chopper-spawning station block that reports the FireStation type.
 */
using UnityEngine;

namespace Balancity
{
    public class FireStation : BasicStation
    {
        public override BlockType GetBlockType()
        {
            return BlockType.FireStation;
        }
    }
}
