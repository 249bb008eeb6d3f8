/*
 * Defines a goal to get blocks powered: either a fixed count from the asset, or every residential
 * and office block in the city. The tracker does not receive events; it reads live counts from
 * MainLoop.Instance on each check. It remembers the powered count from the last check that saw a
 * change.
 */
using System;
using UnityEngine;


namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalPowerUpBlocks", menuName = "BalancityGoals/PowerUpBlocks")]
    public class GoalPowerUpBlocks : GoalBase
    {
        [Header("Goal Parameters")]
        public int m_targetPoweredBlocksCount;
        public bool m_targetAllPoweredBlocks;

        public override GoalTracker CreateTracker()
        {
            return new GoalTrackerPoweredBlocks(this, m_targetAllPoweredBlocks, m_targetPoweredBlocksCount);
        }

        [Serializable]
        public class GoalTrackerPoweredBlocks : GoalTracker
        {
            private int m_targetCount;
            private int m_lastCount;
            private bool m_targetIsAllBlocks;

            public GoalTrackerPoweredBlocks(string goalBaseId, EGoalProgress lastProgressState, int targetCount, int lastCount, bool targetIsAllBlocks)
                : base(goalBaseId, lastProgressState)
            {
                m_targetCount = targetCount;
                m_targetIsAllBlocks = targetIsAllBlocks;
                m_lastCount = lastCount;
            }

            public GoalTrackerPoweredBlocks(GoalBase goalBase, bool targetAllBlocks, int targetBlocksCount) : base(goalBase)
            {
                // In all-blocks mode the target is the sum of the residential and office block
                // counts at creation. m_lastCount starts at the current powered count, so blocks
                // already powered are not reported as new progress.
                m_targetCount = targetAllBlocks ? MainLoop.Instance.GetBlockCount(BlockType.Residential, -1) + MainLoop.Instance.GetBlockCount(BlockType.Office, -1) : targetBlocksCount; 
                m_targetIsAllBlocks = targetAllBlocks;
                m_lastCount = MainLoop.Instance.GetPoweredBlocksCount();
            }


            public override GoalTracker Clone()
            {
                return new GoalTrackerPoweredBlocks(this.GoalBaseId, this.LastProgressState, m_targetCount, m_lastCount, m_targetIsAllBlocks);
            }
            public override void OnStart()
            {
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                // The all-blocks target is recomputed on each check, so it follows blocks added or
                // removed: with 4 residential and 3 office blocks it is 7, and building another
                // office makes it 8.
                if (m_targetIsAllBlocks)
                {
                    m_targetCount = MainLoop.Instance.GetBlockCount(BlockType.Residential, -1) + MainLoop.Instance.GetBlockCount(BlockType.Office, -1);
                }

                int currentlyPoweredCount = MainLoop.Instance.GetPoweredBlocksCount();
                if (currentlyPoweredCount >= m_targetCount)
                {
                    m_lastCount = currentlyPoweredCount;
                    return EGoalProgress.JustCompleted;
                }

                // Any change counts, including a drop in powered blocks, and the stored count is
                // updated so each change is reported once.
                if (currentlyPoweredCount != m_lastCount)
                {
                    m_lastCount = currentlyPoweredCount;
                    return EGoalProgress.JustProgressed;
                }

                return EGoalProgress.Playing;
            }

            public override string GetGoalDescription()
            {
                if (m_targetIsAllBlocks)
                {
                    return I2.Loc.LocalizationManager.GetTermTranslation("goal_power_all_blocks");
                }

                var goalStr = I2.Loc.LocalizationManager.GetTermTranslation("goal_power_blocks");
                goalStr = goalStr.Replace("[TARGET]", m_targetCount.ToString());
                return goalStr;
            }

            public override string GetProgressDescription()
            {
                // Shows the count stored by the last check, not a fresh MainLoop reading.
                return m_lastCount + "/" + m_targetCount;
            }
        }
    }
}
