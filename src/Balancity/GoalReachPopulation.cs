/*
 * Defines a goal to raise the city's real population, read from ResidentialManager.Instance, above
 * a random target. The tracker starts with the population at creation as its progress mark. On
 * each check it compares the live value with the target and with that mark.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Balancity
{    
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewPopulationGoal", menuName = "BalancityGoals/ReachPopulation")]
    public class GoalReachPopulation : GoalBase
    {
        [Header("Goal Parameters")]
        public float m_minTargetPopulation;
        public float m_maxTargetPopulation;

        public override GoalTracker CreateTracker()
        {
            // Float Random.Range includes both bounds of the configured population range.
            return new GoalTrackerReachPopulation(
                this, ResidentialManager.Instance.TotalPopulationReal,
                UnityEngine.Random.Range(m_minTargetPopulation, m_maxTargetPopulation));
        }

        [Serializable]
        public class GoalTrackerReachPopulation : GoalTracker
        {
            public float m_populationStart;
            public float m_populationTarget;
            public float m_populationLastProgress;

            public GoalTrackerReachPopulation(string goalBaseId, EGoalProgress lastProgressState, float populationStart,
                float populationTarget, float populationLastProgress) : base(goalBaseId, lastProgressState)
            {
                m_populationStart = populationStart;
                m_populationTarget = populationTarget;
                m_populationLastProgress = populationLastProgress;
            }

            public GoalTrackerReachPopulation(GoalBase goalBase, float start, float target) : base(goalBase)
            {
                m_populationStart = start;
                m_populationTarget = target;
                m_populationLastProgress = start;
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerReachPopulation(GoalBaseId, LastProgressState,
                    m_populationStart, m_populationTarget, m_populationLastProgress);
            }


            public override void OnStart()
            {
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                var currentPopulation = ResidentialManager.Instance.TotalPopulationReal;

                // Completion needs the population strictly above the target, so reaching exactly
                // the target still reports Playing or progress.
                if (currentPopulation > m_populationTarget)
                {
                    return EGoalProgress.JustCompleted;
                }

                // With target 800 and mark 100, progress needs more than 200 new people since the
                // mark, that is, a population above 300; the mark then moves to that population.
                if (currentPopulation - m_populationLastProgress > m_populationTarget * 0.25f)
                {
                    m_populationLastProgress = currentPopulation;
                    return EGoalProgress.JustProgressed;
                }

                return EGoalProgress.Playing;
            }


            public override string GetProgressDescription()
            {
                var currentPopulation = ResidentialManager.Instance.TotalPopulationReal;
                // Prints whole numbers with comma grouping, such as 1,250/2,000. Zero or less
                // prints 0, since the #,# format gives an empty string for zero.
                return (currentPopulation > 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#}", currentPopulation) : "0") + "/" +
                       string.Format(CultureInfo.InvariantCulture, "{0:#,#}", m_populationTarget);
            }

            public override string GetGoalDescription()
            {
                var goalStr = I2.Loc.LocalizationManager.GetTermTranslation("goal_reach_population");
                // Unlike in the height goals, the target is inserted rounded and grouped the same
                // way as in the progress text, so 1499.6 appears as 1,500.
                return goalStr.Replace("[TARGET]",string.Format(CultureInfo.InvariantCulture, "{0:#,#}", m_populationTarget));
            }
        }
    }
}
