/*
 * Hospital block: a BasicStation that reports BlockType.Hospital.
 */
using UnityEngine;

namespace Balancity
{
	public class Hospital : BasicStation
	{
        public override BlockType GetBlockType()
        {
            return BlockType.Hospital;
        }
    }
}
