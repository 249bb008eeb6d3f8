/*
 * Defines a goal that needs both the city's maximum height and its real population to reach random
 * targets. CreateTracker records the current MainLoop height and ResidentialManager population as
 * start values and draws each target separately from its configured range. The tracker keeps a
 * separate progress mark per measure. CheckWinningConditions reads both live values on each call,
 * first for completion and then for a step of progress in either measure.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewHeightGoal", menuName = "BalancityGoals/ReachHeightPeople")]
    public class GoalReachHeightPeople : GoalBase
    {
        [Header("Goal Parameters")]
        public float m_minTargetHeight;
        public float m_maxTargetHeight;
        public float m_minTargetPopulation;
        public float m_maxTargetPopulation;

        public override GoalTracker CreateTracker()
        {
            // Each target comes from an inclusive float Random.Range over its own bounds.
            return new GoalTrackerReachHeightPeople(this,
                MainLoop.Instance.MaxHeight, UnityEngine.Random.Range(m_minTargetHeight, m_maxTargetHeight),
                ResidentialManager.Instance.TotalPopulationReal,
                UnityEngine.Random.Range(m_minTargetPopulation, m_maxTargetPopulation));
        }

        [Serializable]
        public class GoalTrackerReachHeightPeople : GoalTracker
        {
            public float m_heightStart;
            public float m_heightTarget;
            public float m_heightLastProgress;
            public float m_populationStart;
            public float m_populationTarget;
            public float m_populationLastProgress;

            public GoalTrackerReachHeightPeople(string goalBaseId, EGoalProgress lastProgressState, float heightStart,
                float heightTarget, float heightLastProgress, float populationStart, float populationTarget,
                float populationLastProgress) : base(goalBaseId, lastProgressState)
            {
                m_heightStart = heightStart;
                m_heightTarget = heightTarget;
                m_heightLastProgress = heightLastProgress;
                m_populationStart = populationStart;
                m_populationTarget = populationTarget;
                m_populationLastProgress = populationLastProgress;
            }

            public GoalTrackerReachHeightPeople(GoalBase goalBase, float start, float target, float peopleStart,
                float peopleTarget) : base(goalBase)
            {
                m_heightStart = start;
                m_heightTarget = target;
                m_heightLastProgress = start;
                m_populationStart = peopleStart;
                m_populationTarget = peopleTarget;
                m_populationLastProgress = peopleStart;
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerReachHeightPeople(GoalBaseId, LastProgressState,
                    m_heightStart, m_heightTarget, m_heightLastProgress, m_populationStart, m_populationTarget,
                    m_populationLastProgress);
            }

            public override void OnStart()
            {
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                var currentHeight = MainLoop.Instance.MaxHeight;
                var currentPopulation = ResidentialManager.Instance.TotalPopulationReal;
                // Both targets must be met in the same check, and here values equal to the targets
                // count, unlike in the single-measure height and population goals.
                if (currentHeight >= m_heightTarget && currentPopulation >= m_populationTarget)
                {
                    return EGoalProgress.JustCompleted;
                }

                // Both measures are tested without short-circuiting, so one call can move both
                // marks while returning a single JustProgressed.
                var progressed = false;
                // A step is more than a quarter of the target: with height target 400 and mark
                // 100, the height must exceed 200.
                if (currentHeight - m_heightLastProgress > m_heightTarget * 0.25f)
                {
                    m_heightLastProgress = currentHeight;
                    progressed = true;
                }

                // With population target 1000 and mark 0, the population must exceed 250 to count
                // as a step.
                if (currentPopulation - m_populationLastProgress > m_populationTarget * 0.25f)
                {
                    m_populationLastProgress = currentPopulation;
                    progressed = true;
                }

                if (progressed)
                {
                    return EGoalProgress.JustProgressed;
                }

                return EGoalProgress.Playing;
            }


            public override string GetProgressDescription()
            {
                var currentPopulation = ResidentialManager.Instance.TotalPopulationReal;
                // Produces text such as 1,200m/2,000m 350/500, with whole numbers grouped by
                // commas. Values of zero or below print 0 because the #,# format prints nothing
                // for zero.
                return (MainLoop.Instance.MaxHeight > 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#}", MainLoop.Instance.MaxHeight) : "0") +
                       "m/" + string.Format(CultureInfo.InvariantCulture, "{0:#,#}", m_heightTarget) + "m " +
                       (currentPopulation > 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#}", currentPopulation) : "0") + "/" +
                       string.Format(CultureInfo.InvariantCulture, "{0:#,#}", m_populationTarget);
            }

            public override string GetGoalDescription()
            {
                var goalStr = I2.Loc.LocalizationManager.GetTermTranslation("goal_reach_height_popu");
                // The term may hold [TARGETHEIGHT] and [TARGETPOPULATION] placeholders. They are
                // filled with the raw float targets in the current culture's default format, not
                // the rounded form used in the progress text.
                goalStr = goalStr.Replace("[TARGETHEIGHT]", m_heightTarget.ToString());
                goalStr = goalStr.Replace("[TARGETPOPULATION]", m_populationTarget.ToString());
                return goalStr;
            }
        }
    }
}
