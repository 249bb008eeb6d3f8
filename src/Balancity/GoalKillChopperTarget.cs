/*
 * Defines a goal asset that counts destroyed chopper targets of one ChopperTarget.Type, and builds
 * a tracker for each play of the goal. CreateTracker picks a random target count and passes the
 * type and an optional localization key to the nested tracker. The tracker registers itself with
 * ChopperTarget in OnStart and counts each OnTargetDestroyed call. It unregisters when the count
 * reaches the target or when it is finalized. CheckWinningConditions compares the count with the
 * target and with the last reported count to choose the progress state.
 */
using System;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewGoalBuildBlock", menuName = "BalancityGoals/GoalKillChopperTarget")]
    public class GoalKillChopperTarget : GoalBase
    {
        public ChopperTarget.Type m_type;

        [Header("Goal Optional Parameters")]
        public string m_localizationKey;

        [Header("Goal Parameters")]
        public int m_countMin = 1;
        public int m_countMax = 1;

        public override GoalTracker CreateTracker()
        {
            // Unity's integer Random.Range excludes the maximum, so min 2 and max 5 gives 2, 3 or
            // 4; with the default bounds of 1 and 1 it returns 1.
            return new GoalTrackerKillChopperTarget(this, UnityEngine.Random.Range(m_countMin, m_countMax), m_type, m_localizationKey);
        }

        [Serializable]
        public class GoalTrackerKillChopperTarget : GoalTracker, ChopperTarget.IChopperTargetDestroyedCallBack
        {
            [SerializeField] private int m_targetCount;
            [SerializeField] private int m_count;
            [SerializeField] private int m_previousCount;
            [SerializeField] private ChopperTarget.Type m_type;

            /// <summary>
            /// Unlike the counters above it has no SerializeField attribute, so Unity does not
            /// serialize it; only the constructors and Clone carry it.
            /// </summary>
            private string m_localizationKey;

            public GoalTrackerKillChopperTarget(string goalBaseId, EGoalProgress lastProgressState, int targetCount,
                int count, int previousCount, ChopperTarget.Type type, string localizationKey) : base(goalBaseId, lastProgressState)
            {
                m_targetCount = targetCount;
                m_count = count;
                m_previousCount = previousCount;
                m_type = type;
                m_localizationKey = localizationKey;
            }

            public GoalTrackerKillChopperTarget(GoalBase goalBase, int count, ChopperTarget.Type type, string overrideDescription) : base(goalBase)
            {
                m_targetCount = count;
                m_count = 0;
                m_previousCount = 0;
                m_localizationKey = overrideDescription;
                m_type = type;
            }

            public override GoalTracker Clone()
            {
                // The copy is not registered with ChopperTarget; a tracker registers only in
                // OnStart.
                return new GoalTrackerKillChopperTarget(this.GoalBaseId, this.LastProgressState, m_targetCount, m_count, m_previousCount, m_type, m_localizationKey);
            }

            ~GoalTrackerKillChopperTarget()
            {
                ChopperTarget.UnregisterTargetDestroyedCallBack(this);
            }


            public void OnTargetDestroyed()
            {
                m_count++;
            }

            ChopperTarget.Type ChopperTarget.IChopperTargetDestroyedCallBack.GetType()
            {
                return m_type;
            }


            public override void OnStart()
            {
                ChopperTarget.RegisterTargetDestroyedCallBack(this);
            }


            protected override EGoalProgress CheckWinningConditions()
            {
                // Completion is checked before progress, and the tracker unregisters from
                // ChopperTarget as soon as the target is reached.
                if (m_count >= m_targetCount)
                {
                    ChopperTarget.UnregisterTargetDestroyedCallBack(this);
                    return EGoalProgress.JustCompleted;
                }

                // Storing the new count means each increase is reported once: with target 3, a
                // count rising from 0 to 1 returns JustProgressed, the next check at 1 returns
                // Playing, and reaching 3 returns JustCompleted.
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
                if (!string.IsNullOrEmpty(m_localizationKey))
                {
                    var desc = I2.Loc.LocalizationManager.GetTermTranslation(m_localizationKey);
                    // The translated text may hold a [TARGET] placeholder, which is replaced with
                    // the target count.
                    return desc.Replace("[TARGET]", m_targetCount.ToString());
                }

                return "Extinguish " + m_targetCount + " Fires";
            }
        }
    }
}
