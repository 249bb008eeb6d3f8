/*
 * Plain block whose only change is reporting the ControlTower type.
 */
using UnityEngine;

namespace Balancity
{
    public class ControlTower : BaseBlock
    {
        public override BlockType GetBlockType()
        {
            return BlockType.ControlTower;
        }
    }
}
