/*
 * Runs per-office updates over a block list that must contain only Office blocks; a direct cast
 * throws on any other entry. One pass refreshes mergeability and the other refreshes alerts and
 * sprites.
 */
using System.Collections.Generic;

namespace Balancity
{
	public class OfficeManager : MonoSingleton<OfficeManager>
    {
        public void UpdateOfficeState( LinkedList<BaseBlock> blockList )
        {
            foreach( BaseBlock bb in blockList )
            {
                Office ofBlock = (Office)bb;
                ofBlock.UpdateCanMerge();
            }
        }

        public void UpdateVisualState( LinkedList<BaseBlock> blockList )
        {
            foreach( BaseBlock bb in blockList )
            {
                Office ofBlock = (Office)bb;
                ofBlock.UpdateVisualState();
            }
        }
    }
}
