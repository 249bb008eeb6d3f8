/*
 * Park tree block that only identifies itself as BlockType.Tree.
 */
namespace Balancity
{
	public class ParkTree : BaseBlock
	{
        public override BlockType GetBlockType()
        {
            return BlockType.Tree;
        }
    }
}
