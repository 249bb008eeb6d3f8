/*
 * Goal asking the player to build a number of blocks of one type and level, plus its tracker.
 * CreateTracker picks the target count, then the tracker's OnStart records a baseline and
 * subscribes to block creation. Each CheckWinningConditions call counts blocks built since that
 * baseline, unless SetupManualCount has switched it to counts pushed in through UpdateCount.
 * Descriptions come from localization terms with the block name and target filled in.
 */
using System;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalBuildBlock", menuName = "BalancityGoals/BuildBlock")]
    public class GoalBuildBlock : GoalBase
    {
        [Header("Goal Parameters")]
        public BlockType m_blockType;

        public int m_level;

        [Header("Goal Optional Parameters")]
        public string m_overrideDescriptionId;

        public int m_countMin = 1;
        public int m_countMax = 1;

        public override GoalTracker CreateTracker()
        {
            // Unity's integer Random.Range excludes the maximum, so min 1 and max 3 give 1 or 2;
            // equal bounds give that value.
            return new GoalTrackerBuildBlock(this, m_blockType, m_level,
                UnityEngine.Random.Range(m_countMin, m_countMax), m_overrideDescriptionId);
        }

        [Serializable]
        public class GoalTrackerBuildBlock : GoalTracker, BaseBlock.ICreateBlockCallBack
        {

            [SerializeField]
            public BlockType m_blockType;

            [SerializeField]
            private int m_level;

            [SerializeField]
            private int m_targetCount;

            [SerializeField]
            private int m_count;

            [SerializeField]
            private int m_previousCount;

            [SerializeField]
            private int m_startCount;

            private string m_overrideDescriptionId;

            private bool m_manualCount;

            /// <summary>
            /// Restores every field; Clone uses it so a copy keeps its counts, baseline and manual
            /// mode.
            /// </summary>
            public GoalTrackerBuildBlock(string goalBaseId, EGoalProgress lastProgressState, BlockType blockType, int level, int targetCount, int count, int previousCount,
                int startCount, string overrideDescriptionId, bool manualCount)
                : base(goalBaseId, lastProgressState)
            {
                m_blockType = blockType;
                m_level = level;
                m_targetCount = targetCount;
                m_count = count;
                m_previousCount = previousCount;
                m_startCount = startCount;
                m_overrideDescriptionId = overrideDescriptionId;
                m_manualCount = manualCount;
            }

            /// <summary>
            /// New trackers start with zero counts, a zero baseline and automatic counting; OnStart
            /// sets the real baseline.
            /// </summary>
            public GoalTrackerBuildBlock(GoalBase goalBase, BlockType type, int level, int count, string overrideDescription)
                : base(goalBase)
            {
                m_level = level;
                m_targetCount = count;
                m_blockType = type;
                m_count = 0;
                m_previousCount = 0;
                m_overrideDescriptionId = overrideDescription;
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerBuildBlock(GoalBaseId, LastProgressState, m_blockType, m_level, m_targetCount, m_count, m_previousCount, m_startCount,
                    m_overrideDescriptionId, m_manualCount);
            }

            /// <summary>
            /// Unsubscribes when the tracker is collected, in case it never completed.
            /// </summary>
            ~GoalTrackerBuildBlock()
            {
                BaseBlock.UnregisterCreateBlockCallBack(this);
            }

            public override void OnStart()
            {
                // Must run before the first CheckWinningConditions, since the count is measured
                // from this baseline; e.g. 4 existing blocks and 7 now gives 3.
                m_startCount = MainLoop.Instance.GetBlockCount(m_blockType, m_level);
                BaseBlock.RegisterCreateBlockCallBack(this);

                // Special buildings use a zero baseline, so ones already standing count toward the
                // target.
                if (m_blockType == BlockType.SpecialBuilding)
                {
                    // Count all the special buildings
                    m_startCount = 0;
                }
            }

            public void OnBlockCreated(BlockType type, int blockLevel, BaseBlock blockCreated)
            {
                // In manual mode, counts come only from UpdateCount.
                if (m_manualCount)
                {
                    return;
                }

                if (type == m_blockType && blockLevel == m_level)
                {
                    // In automatic mode this increment lasts only until the next
                    // CheckWinningConditions, which recomputes the count from the main loop.
                    m_count++;

                    if( type == BlockType.SpecialBuilding &&
                        LevelConfig.Instance != null &&
                        LevelConfig.Instance.IsFreeBuildLevel)
                    {
                        // Placing a special building in a free-build level pauses goal updates
                        // briefly and raises the goal limit.
                        GoalsManager.Instance.BlockUpdatesFor(2.0f); // Pass 2 seconds to allow extra time for slower devices

                        if ( m_level >= 0 )
                        {
                            ProgressionManager.Instance.MaxGoals = 2;
                        }

                        // Both checks can run and the later one wins: level 0 gives 2, level 1 or
                        // higher gives 3, and a negative level leaves the limit unchanged.
                        if( m_level >= 1 )
                        {
                            ProgressionManager.Instance.MaxGoals = 3;
                        }
                    }
                }
            }

            public void SetupManualCount(int target, BlockType blockType, int blockLevel)
            {
                // From here on only UpdateCount changes m_count, and block creation events are
                // ignored.
                m_manualCount = true;
                m_targetCount = target;
                m_blockType = blockType;
                m_level = blockLevel;
            }

            public void UpdateCount(int count)
            {
                m_count = count;
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                if (!m_manualCount)
                {
                    int currentCount = MainLoop.Instance.GetBlockCount(m_blockType, m_level);
                    // Blocks removed since the baseline can make this negative, e.g. start 5 and
                    // now 4, so it is clamped to 0.
                    m_count = currentCount - m_startCount;
                    if (m_count < 0)
                    {
                        m_count = 0;
                    }
                }

                // Check if the player achieved the goal
                if (m_count >= m_targetCount)
                {
                    // Stops listening once the target is met; UpdateGoalProgress does not call
                    // this check again after JustCompleted.
                    BaseBlock.UnregisterCreateBlockCallBack(this);
                    return EGoalProgress.JustCompleted;
                }
                // Check if the player built anything new from last frame to this frame
                else if (m_count > m_previousCount)
                {
                    m_previousCount = m_count;
                    return EGoalProgress.JustProgressed;
                }
                else
                {
                    // Nothing new
                    return EGoalProgress.Playing;
                }
            }

            public override string GetProgressDescription()
            {
                // Built over target, e.g. "2/5".
                return m_count + "/" + m_targetCount;
            }

            public override string GetGoalDescription()
            {
                // An override term replaces the generated text entirely.
                if (!string.IsNullOrEmpty(m_overrideDescriptionId))
                {
                    return I2.Loc.LocalizationManager.GetTermTranslation(m_overrideDescriptionId);
                }

                string termID = string.Empty;
                // Targets of 0 or 1 use singular terms with only [BLOCKTYPE] replaced; larger
                // targets use plural terms and also fill [COUNT].
                if (m_targetCount < 2)
                {
                    // Special buildings and trees get their own singular wording and other types
                    // the generic one; in the plural, only trees differ.
                    switch (m_blockType)
                    {
                        case BlockType.SpecialBuilding:
                            termID = "goal_buildblock_build_the_singlular";
                            break;
                        case BlockType.Tree:
                            termID = "goal_buildblock_plant_singlular";
                            break;
                        default:
                            termID = "goal_buildblock_build_a_singlular";
                            break;
                    }

                    string desc = I2.Loc.LocalizationManager.GetTermTranslation(termID);
                    return desc.Replace("[BLOCKTYPE]", BaseBlock.GetBlockName(m_blockType, m_level, false));
                }
                else
                {
                    switch (m_blockType)
                    {
                        case BlockType.Tree:
                            termID = "goal_buildblock_plant_plural";
                            break;
                        default:
                            termID = "goal_buildblock_build_plural";
                            break;
                    }
                    string desc = I2.Loc.LocalizationManager.GetTermTranslation(termID);
                    desc = desc.Replace("[COUNT]", m_targetCount.ToString());
                    return desc.Replace("[BLOCKTYPE]", BaseBlock.GetBlockName(m_blockType, m_level, true));
                }
            }
        }

    }
}
