/*
 * A block type with no behaviour beyond reporting BlockType.Terrace.
 */
using UnityEngine;

namespace Balancity
{
    public class Terrace : BaseBlock
    {
        public override BlockType GetBlockType()
        {
            return BlockType.Terrace;
        }
    }
}
