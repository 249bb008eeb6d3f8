/*
 * Defines a goal to raise the city's maximum height above a random target. The tracker records
 * MainLoop.Instance.MaxHeight at creation as both the start and the last progress mark. On each
 * check it compares the live height with the target and with that mark.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewHeightGoal", menuName = "BalancityGoals/ReachHeight")]
    public class GoalReachHeight : GoalBase
    {
        [Header("Goal Parameters")]
        public float m_minTargetHeight;
        public float m_maxTargetHeight;

        public override GoalTracker CreateTracker()
        {
            // Float Random.Range includes both bounds, so the target can equal either configured
            // height.
            return new GoalTrackerReachHeight(this, MainLoop.Instance.MaxHeight, UnityEngine.Random.Range(m_minTargetHeight, m_maxTargetHeight));
        }

        [Serializable]
        public class GoalTrackerReachHeight : GoalTracker
        {
            public float m_heightStart;
            public float m_heightTarget;
            public float m_heightLastProgress;

            public GoalTrackerReachHeight(string goalBaseId, EGoalProgress lastProgressState, float heightStart, float heightTarget, float heightLastProgress) : base(goalBaseId, lastProgressState)
            {
                m_heightStart = heightStart;
                m_heightTarget = heightTarget;
                m_heightLastProgress = heightLastProgress;
            }

            public GoalTrackerReachHeight(GoalBase goalBase, float start, float target) : base(goalBase)
            {
                m_heightStart = start;
                m_heightTarget = target;
                m_heightLastProgress = start;
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerReachHeight(GoalBaseId, LastProgressState, m_heightStart, m_heightTarget, m_heightLastProgress);
            }


            public override void OnStart()
            {
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                float currentHeight = MainLoop.Instance.MaxHeight;

                // Completion needs the height strictly above the target; a height equal to the
                // target still reports Playing or progress.
                if (currentHeight > m_heightTarget)
                {
                    return EGoalProgress.JustCompleted;
                }

                // Progress is reported in steps of more than a quarter of the target: with target
                // 200 and mark 50, the height must pass 100 before JustProgressed, and the mark
                // then moves to that height.
                if (currentHeight - m_heightLastProgress > m_heightTarget * 0.25f)
                {
                    m_heightLastProgress = currentHeight;
                    return EGoalProgress.JustProgressed;
                }

                return EGoalProgress.Playing;
            }


            public override string GetProgressDescription()
            {
                // The #,# format rounds to whole metres with comma grouping, so 1234.6 becomes
                // 1,235. It prints nothing for zero, hence the explicit 0 when the height is not
                // positive.
                return (MainLoop.Instance.MaxHeight > 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#}", MainLoop.Instance.MaxHeight) : "0") +
                       "m/" + string.Format(CultureInfo.InvariantCulture, "{0:#,#}", m_heightTarget) + "m";
            }

            public override string GetGoalDescription()
            {
                var goalStr = I2.Loc.LocalizationManager.GetTermTranslation("goal_reach_height");
                return goalStr.Replace("[TARGET]", m_heightTarget.ToString());;
            }
        }
    }
}
