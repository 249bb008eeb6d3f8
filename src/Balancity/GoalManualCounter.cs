/*
 * Defines a counter goal whose count is not measured by the tracker itself but pushed in from
 * outside through UpdateCount. CreateTracker picks a random target. Other code may later change
 * the target with SetTargetCount or the description key with SetDescriptionLockKey.
 * CheckWinningConditions compares the pushed count with the target and with the last reported
 * count.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Balancity
{ 
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalManualCounter", menuName = "BalancityGoals/ManualCounter")]
    public class GoalManualCounter : GoalBase
    {
        [Header("Goal Optional Parameters")]
        public string m_overrideDescriptionId;

        [Header("Goal Parameters")]
        public int m_countMin = 1;
        public int m_countMax = 1;

        public override GoalTracker CreateTracker()
        {
            // Integer Random.Range excludes the maximum: min 1 and max 4 gives 1, 2 or 3, and
            // equal bounds return that bound.
            return new GoalTrackerManualCounter(this, UnityEngine.Random.Range(m_countMin, m_countMax), m_overrideDescriptionId);
        }

        [Serializable]
        public class GoalTrackerManualCounter : GoalTracker
        {
            [SerializeField] private int m_targetCount;
            [SerializeField] private int m_count;
            [SerializeField] private int m_previousCount;
            [SerializeField] private int m_startCount;

            private string m_overrideDescriptionId;

            public GoalTrackerManualCounter(string goalBaseId, EGoalProgress lastProgressState, int targetCount,
                int count, int previousCount, int startCount, string overrideDescriptionId) : base(goalBaseId, lastProgressState)
            {
                m_targetCount = targetCount;
                m_count = count;
                m_previousCount = previousCount;
                m_startCount = startCount;
                m_overrideDescriptionId = overrideDescriptionId;
            }

            public GoalTrackerManualCounter(GoalBase goalBase, int count, string overrideDescription) : base(goalBase)
            {
                m_targetCount = count;
                m_count = 0;
                m_previousCount = 0;
                // m_startCount is not assigned here and stays 0.
                m_overrideDescriptionId = overrideDescription;
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerManualCounter(this.GoalBaseId, this.LastProgressState, m_targetCount, m_count, m_previousCount, m_startCount, m_overrideDescriptionId);
            }

            ~GoalTrackerManualCounter()
            {

            }

            public override void OnStart()
            {
                
            }

            public void SetTargetCount(int target)
            {
                m_targetCount = target;
            }

            public void SetDescriptionLockKey(string id)
            {
                m_overrideDescriptionId = id;
            }

            /// <summary>
            /// Sets the absolute count rather than adding to it, so callers pass the running total.
            /// </summary>
            public void UpdateCount(int count)
            {
                m_count = count;
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                if (m_count >= m_targetCount)
                {
                    return EGoalProgress.JustCompleted;
                }

                // Because m_previousCount only rises, a count that drops and climbs again counts
                // as progress only once it passes the earlier high. For example, after 4 is
                // reported, UpdateCount(2) then UpdateCount(4) gives Playing, and UpdateCount(5)
                // gives JustProgressed.
                if (m_count > m_previousCount)
                {
                    m_previousCount = m_count;
                    return EGoalProgress.JustProgressed;
                }

                return EGoalProgress.Playing;
            }

            public override string GetProgressDescription()
            {
                return m_count + "/" + m_targetCount;
            }

            public override string GetGoalDescription()
            {
                if (!string.IsNullOrEmpty(m_overrideDescriptionId))
                {
                    // Any [COUNT] placeholder in the translated term is replaced by the target
                    // count.
                    return LocalizationManager.GetTermTranslation(m_overrideDescriptionId).Replace("[COUNT]", m_targetCount.ToString());
                }

                // Without a key the description falls back to the count/target text, such as 2/5.
                return GetProgressDescription();
            }
        }
    }
}
