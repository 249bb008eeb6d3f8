/*
 * Defines a goal that completes only when game code calls ManuallyEndGoal on its tracker, with a
 * localized description taken from the asset's key. The tracker keeps just the key and a finished
 * flag, and Clone copies both so a copied tracker keeps its completion.
 */
using System;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalManual", menuName = "BalancityGoals/GoalManual")]
    public class GoalManual : GoalBase
    {
        [Header("Goal Parameters")]
        public string m_localizationDescriptionKey;

        public override GoalTracker CreateTracker()
        {
            return new GoalTrackerManual(this, m_localizationDescriptionKey);
        }

        [Serializable]
        public class GoalTrackerManual : GoalTracker
        {
            private string m_localizationKey;
            private bool m_finished;

            public GoalTrackerManual(string goalBaseId, EGoalProgress lastProgressState, string localizationKey, bool finished) : base(goalBaseId, lastProgressState)
            {
                m_localizationKey = localizationKey;
                m_finished = finished;
            }

            public GoalTrackerManual(GoalBase goalBase, string overrideDescription) : base(goalBase)
            {
                // m_finished is left at its default of false, so a new tracker starts unfinished.
                m_localizationKey = overrideDescription;
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerManual(this.GoalBaseId, this.LastProgressState, m_localizationKey, m_finished);
            }

            ~GoalTrackerManual()
            {

            }

            public override void OnStart()
            {

            }


            public override void ManuallyEndGoal()
            {
                m_finished = true;
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                // There is no progress step: the tracker reports Playing until the flag is set,
                // then JustCompleted on every later check.
                if (m_finished)
                {
                    return EGoalProgress.JustCompleted;
                }

                return EGoalProgress.Playing;
            }

            public override string GetProgressDescription()
            {
                // Returns an empty string because the goal has no measurable progress.
                return "";
            }

            public override string GetGoalDescription()
            {
                if (!string.IsNullOrEmpty(m_localizationKey))
                {
                    return I2.Loc.LocalizationManager.GetTermTranslation(m_localizationKey);
                }

                // A null or empty key shows this placeholder text instead of a translation.
                return "-- Missing key --";
            }
        }
    }
}
