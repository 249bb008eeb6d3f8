/*
 * Upgrades blocks by merging a block with a configured set of same-type, same-level neighbours
 * into one block of the next level. CheckBlocksThatCanMerge is called repeatedly and resumes from
 * a stored index in the block list. It stops after one successful merge, or once more than
 * MaxOverlapTests physics point tests have been made, which spreads the work over calls.
 * MergeBlockWithNeighbours reads the next-level requirements from LevelConfig and probes the
 * neighbour positions with Physics2D. On success it creates the upgraded block and destroys the
 * originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Balancity
{
	class MergeBlocks
	{
        /// <summary>
        /// Budget of point tests per call. It is checked only after a whole block has been
        /// processed, so one call can exceed it by one block's tests.
        /// </summary>
        const int MaxOverlapTests = 10;

        /// <summary>
        /// Single-slot buffer: only the first collider found at a point is inspected.
        /// </summary>
        private static Collider2D[] s_results = new Collider2D[1];
        /// <summary>
        /// Shared scratch array holding the neighbours chosen for the merge in progress; it is
        /// grown when a setup needs more entries and is never shrunk.
        /// </summary>
        static BaseBlock[] s_neighbours;
        
        int m_checkIndex = 0;
        int m_overlapTests = 0;

        public void CheckBlocksThatCanMerge( LinkedList<BaseBlock> blockList )
        {
            // The stored position wraps to the start once the end has been reached or the list has
            // shrunk below it.
            if( m_checkIndex >= blockList.Count )
            {
                m_checkIndex = 0;
            }

            m_overlapTests = 0;

            // Skips the first m_checkIndex blocks; a LinkedList has no indexer, so the skip is
            // done by counting down during enumeration.
            int i = m_checkIndex;
            foreach( BaseBlock bb in blockList )
            {
                if( i > 0 )
                {
                    i--;
                    continue;
                }

                // m_checkIndex is not advanced on a successful merge, so the next call resumes at
                // the same position.
                if( bb.CanMerge() && MergeBlockWithNeighbours( bb ) )
                {
                    return; //  Block checking ended, continue on the next frame.
                }

                m_checkIndex++;

                if( m_overlapTests > MaxOverlapTests )
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true only if a merge was performed. Each entry of m_nextStateChecks describes
        /// one required neighbour by one or more offsets from the block's collider centre. Every
        /// offset of an entry must hit the same block, and that block must share bb's type and
        /// level, be able to merge, and not already be claimed by an earlier entry.
        /// </summary>
        private bool MergeBlockWithNeighbours( BaseBlock bb )
        {
            BlocksSetup setup = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();

            BlocksSetup.BlockSetupLevels levels = setup.GetBlockSetupLevels( bb.GetBlockType(), bb.BlockLevel );

            // No setup for this type and level means there is no next level.
            if( levels == null )
            {
                return false;
            }

            if( levels.m_nextStateRequiredUnlockables != null )
            {
                foreach( Unlockable unlockable in levels.m_nextStateRequiredUnlockables )
                {
                    if( !MonoSingleton<LevelConfig>.Instance.IsUnlocked( unlockable ) )
                    {
                        return false; //  Didn't unlock block.
                    }
                }
            }

            int neighbourCount = levels.m_nextStateChecks.Length;
            if( neighbourCount <= 0 )
            {
                return false;
            }

            if( s_neighbours == null || neighbourCount > s_neighbours.Length )
            {
                s_neighbours = new BaseBlock[neighbourCount];
            }

            {   //  Reset buffer
                // The whole buffer is cleared, not just neighbourCount entries, because the
                // destroy loop at the end walks every slot and a larger buffer may still hold
                // blocks from an earlier check.
                for( int i = 0; i < s_neighbours.Length; ++i )
                {
                    s_neighbours[i] = null;
                }
            }

            Vector2 mergeCheckPos = new Vector2();

            // Offsets are measured from the collider's bounds centre, not from the transform
            // position.
            Bounds blockBounds = bb.GetCollider().bounds;

            float blockPosX = blockBounds.center.x;
            float blockPosY = blockBounds.center.y;

            for( int n = 0; n < neighbourCount; ++n )
            {
                BaseBlock neighbour = null;

                foreach( Vector2 checkCoord in levels.m_nextStateChecks[n].m_checkCoord )
                {
                    mergeCheckPos.Set( blockPosX + checkCoord.x, blockPosY + checkCoord.y );

                    // Counted before the test, so every physics query counts toward the per-call
                    // budget, including the one that ends the check.
                    m_overlapTests++;
                    if( Physics2D.OverlapPointNonAlloc( mergeCheckPos, s_results ) == 0 )
                    {
                        return false;   //  No block found.
                    }

                    BaseBlock cubeBlock = s_results[0].GetComponent<BaseBlock>();
                    if( cubeBlock == null )
                    {
                        return false;   //  Result is not a block.
                    }

                    if( neighbour == null )
                    {
                        if( cubeBlock.GetBlockType() != bb.GetBlockType() || cubeBlock.BlockLevel != bb.BlockLevel )
                        {
                            return false;   //  Result is not of the same type and level.
                        }

                        if( !cubeBlock.CanMerge() )
                        {
                            return false;   //  Result cannot merge.
                        }

                        neighbour = cubeBlock;
                    }
                    else
                    {
                        if( neighbour != cubeBlock )
                        {
                            return false;   //  Found different blocks.
                        }
                    }

                }

                if( neighbour == null )
                {
                    return false;   //  Block not found.
                }

                // Rejects a block already chosen for an earlier entry, so one neighbour cannot
                // satisfy two entries.
                for( int i = 0; i < n; ++i )
                {
                    if( s_neighbours[i] == neighbour )
                    {
                        return false;   //  Used neighbour.
                    }
                }

                s_neighbours[n] = neighbour;
            }

            //  We found match, merge.
            Vector3 pos = new Vector3( blockPosX + levels.m_nextStateOffset.x, blockPosY + levels.m_nextStateOffset.y, 0.0f );

            //  Create new block.
            BaseBlock newBlock = BaseBlock.CreateBlock( bb.GetBlockType(), pos, Quaternion.identity, bb.BlockLevel + 1, MainLoop.Instance.GetNewBlockID(), true );

            // If creation fails, nothing is destroyed and false is returned.
            if( newBlock == null )
            {
                return false;
            }

            newBlock.m_spawnScale = Vector3.one;

            // The originals are destroyed only after the new block exists. bb is never stored in
            // s_neighbours, so it is destroyed separately.
            GameObject.Destroy( bb.gameObject );

            foreach( BaseBlock neighbour in s_neighbours )
            {
                if( neighbour != null )
                {
                    GameObject.Destroy( neighbour.gameObject );
                }
            }

            return true;
        }
    }
}
