/*
 * Counts distinct settled blocks that stay inside this object's 2D trigger and holds the step
 * until m_amount of them have been seen. OnTriggerStay2D registers blocks and sets the flag that
 * Run polls. Run can also start a manual-counter goal, whose tracker receives the running count
 * and the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity.LevelScript
{
    public class WaitForTrigger : BaseStep
    {
        public BlockType m_blockType;
        public int m_amount = 1;
        private bool m_isTriggered;
        /// <summary>
        /// Holds GameObject instance IDs, so each block is counted once even though the stay
        /// callback repeats while a collider remains inside. IDs are never removed, so a block that
        /// later leaves still counts.
        /// </summary>
        private List<int> m_registeredBlocks = new List<int>();

        [Header("Goal Build Tracker")]
        public GoalManualCounter  m_goal;
        public bool m_reuseExistingGoal;

        public bool m_goalUpdateIt = true;
        private GoalManualCounter.GoalTrackerManualCounter m_manualTracker;
        public string m_overrideDescriptionString = string.Empty;

        void OnTriggerStay2D(Collider2D other)
        {
            BaseBlock block = other.gameObject.GetComponent<BaseBlock>();

            if (block != null)
            {
                // BlockType.None acts as a wildcard that accepts every block type.
                if (m_blockType == BlockType.None || m_blockType == block.GetBlockType())
                {
                    // Blocks that are still moving or still growing toward their full x scale are
                    // skipped for now. They get counted on a later stay callback once they have
                    // settled.
                    if (block.IsMoving() || block.m_transform.localScale.x < block.m_desiredScale.x)
                    {
                        return;
                    }

                    if (!m_registeredBlocks.Contains(block.gameObject.GetInstanceID()))
                    {
                        m_registeredBlocks.Add(block.gameObject.GetInstanceID());

                        // Before Run has set up the tracker this is null. Blocks counted earlier
                        // reach the tracker only when the next new block is registered and the
                        // whole count is sent.
                        if (m_manualTracker != null && m_goalUpdateIt)
                        {
                            m_manualTracker.UpdateCount(m_registeredBlocks.Count);
                        }

                        if (m_registeredBlocks.Count >= m_amount)
                        {
                            m_isTriggered = true;
                        }
                    }
                }
            }
        }

        public override IEnumerator Run()
        {
            // Start goal
            if (m_goal != null)
            {
                if (m_reuseExistingGoal)
                {
                    // The as cast gives null when the goal's tracker is not a manual counter, and
                    // then the target and description setup below is skipped.
                    m_manualTracker = GoalsManager.Instance.GetOrStartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter;
                }
                else
                {
                    m_manualTracker = GoalsManager.Instance.StartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter;
                }
                if (m_manualTracker != null)
                {
                    m_manualTracker.SetTargetCount(m_amount);
                    if (!string.IsNullOrEmpty(m_overrideDescriptionString))
                    {
                        m_manualTracker.SetDescriptionLockKey(m_overrideDescriptionString);
                    }
                    
                    // Hack
                    var container = ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_hudGoalsContainer;
                    container.UpdateDescriptions();
                }
            }

            while (!m_isTriggered)
            {
                yield return null;
            }
        }
    }
}
