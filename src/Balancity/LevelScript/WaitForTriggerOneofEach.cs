/*
 * Holds the step until blocks of the listed types, all at m_blockLevel, sit settled inside this
 * trigger and are all in perfect state. OnTriggerStay2D keeps the registered list and recomputes
 * the flag that Run polls each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity.LevelScript
{
    public class WaitForTriggerOneofEach : BaseStep
    {
        public BlockType[] m_blockType;
        bool m_isTriggered;
        List<BaseBlock> m_registeredBlocks = new List<BaseBlock>();
        public int m_blockLevel;

        void OnTriggerStay2D(Collider2D other)
        {
            BaseBlock block = other.gameObject.GetComponent<BaseBlock>();

            if (block != null)
            {
                foreach (var blockOption in m_blockType)
                {
                    if (blockOption == BlockType.None || blockOption == block.GetBlockType())
                    {
                        // Leaves the whole callback, not just this entry, when the block is still
                        // moving or growing.
                        if (block.IsMoving() || block.m_transform.localScale.x < block.m_desiredScale.x)
                        {
                            return;
                        }

                        if (!m_registeredBlocks.Contains(block))
                        {
                            if(block.BlockLevel == m_blockLevel)
                                m_registeredBlocks.Add(block);
                        }

                        bool triggered = false;

                        // Compares the number of registered blocks, not of distinct types, with
                        // the list length; for example, three entries are met by any three
                        // registered blocks. With an empty list no entry matches, so the flag
                        // stays false.
                        if (m_registeredBlocks.Count >= m_blockType.Length)
                        {
                            triggered = true;
                            foreach (var blockInList in m_registeredBlocks)
                            {
                                if (!blockInList.IsInPerfectState())
                                {
                                    triggered = false;
                                }
                            }
                        }

                        // Overwritten on each matching entry, so the flag can fall back to false
                        // when a registered block leaves its perfect state.
                        m_isTriggered = triggered;
                    }
                }
            }
        }

        public override IEnumerator Run()
        {
            while (!m_isTriggered)
            {
                yield return null;
            }
        }
    }
}
