/*
 * Police station block: a BasicStation that reports BlockType.PoliceStation.
 */
using UnityEngine;

namespace Balancity
{
	public class PoliceStation : BasicStation
	{
        public override BlockType GetBlockType()
        {
            return BlockType.PoliceStation;
        }
    }
}
