/*
 * Defines the abstract data asset that goals derive from and the tracker that follows one goal
 * during play. Selection runs in two stages: CheckPreSelectionReqs filters by goal type and city,
 * then CheckSelectionReqs requires each prerequisite goal to be finished in saved progress or in
 * the current session before asking the subclass. A subclass's CreateTracker builds a GoalTracker,
 * which stores only the goal id and resolves the asset through GoalsVault on demand, and whose
 * UpdateGoalProgress turns the subclass's winning checks into stored progress states.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Balancity
{
    public abstract class GoalBase : ScriptableObject
    {
        public enum EGoalType
        {
            GlobalFreebuild,
            ManualByLevelScript,
            AutoScenarioSpecific,
        }

        public enum EGoalProgress
        {
            JustStarted,
            Playing,
            JustProgressed,
            JustCompleted,
            Completed
        }

        [Header("Goal Basics")]
        public string m_goalId;

        public Sprite m_icon;

        [Header("Goal Selection")]
        public GoalBase[] m_requiredGoals;

        public EGoalType m_goalType = EGoalType.ManualByLevelScript;

        public string m_supportedCities;

        public int m_priority;

        public float m_coolDown = -1.0f;

        [Header("Goal Rewards")]
        public int m_rewardCoins;

        public BoosterBase m_rewardBooster;

        public GameObject m_tapActorPrefab;

        public bool m_autoPickup = true;

        public void ValidateGoalId()
        {
            // Fills an empty id from the goals vault; the tracker's GoalBase lookup depends on
            // this id being set.
            if (m_goalId == null || m_goalId.Length < 1)
            {
                m_goalId = GoalsVault.Instance.GetNewGoalsId(this);
            }
        }

        public bool HasRewards
        {
            get
            {
                return m_rewardCoins > 0 || m_rewardBooster != null;
            }
        }
        protected virtual bool CompliesWithExtraSelectionReqs()
        {
            return true;
        }

        public bool CheckPreSelectionReqs()
        {
            // Script-driven goals are never picked by automatic selection, whatever the other
            // settings.
            if (m_goalType == EGoalType.ManualByLevelScript)
            {
                return false;
            }

            if (m_goalType == EGoalType.GlobalFreebuild &&
                !LevelConfig.Instance.m_usesGlobalFreebuildGlobal)
            {
                return false;
            }

            // A substring test on the list string: with "CityA,CityB" either city name passes, and
            // an empty list allows every city.
            if (!string.IsNullOrEmpty(m_supportedCities) &&
                !m_supportedCities.Contains(LevelConfig.Instance.ScenarioName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passing true lets a caller that already ran CheckPreSelectionReqs skip repeating it.
        /// </summary>
        public bool CheckSelectionReqs(bool skipPreSelectionReqs = false)
        {
            if (!skipPreSelectionReqs && !CheckPreSelectionReqs())
            {
                return false;
            }

            if (m_requiredGoals != null)
            {
                // Check the list of goals for requirements
                foreach (GoalBase goal in m_requiredGoals)
                {
                    // Check persistent data first
                    if (ProgressionManager.Instance.HasFinishedGoal(goal.m_goalId) < 0f &&
                        !MainLoop.Instance.HasWonGameSessionGoal(goal.m_goalId))
                    {
                        // > 0 mean it has been played and players won it. 
                        // So if goal is in negative, it's not played and not valid
                        return false;
                    }
                }
            }

            // Reached only after every prerequisite passes; subclasses add their own tests here,
            // and the base allows all.
            return CompliesWithExtraSelectionReqs();
        }

        public abstract GoalTracker CreateTracker();

        /// <summary>
        /// A tracker class for a certain Goal type
        /// </summary>
        [Serializable]
        public abstract class GoalTracker
        {
            [SerializeField]
            private string m_goalBaseId;

            [SerializeField]
            private EGoalProgress m_lastProgressState;

            /// <summary>
            /// Fresh trackers start in JustStarted; the second constructor restores a saved or
            /// cloned state.
            /// </summary>
            protected GoalTracker(GoalBase goalBase)
            {
                m_goalBaseId = goalBase.m_goalId;
                m_lastProgressState = EGoalProgress.JustStarted;
            }

            protected GoalTracker(string goalBaseId, EGoalProgress lastProgressState)
            {
                m_goalBaseId = goalBaseId;
                m_lastProgressState = lastProgressState;
            }

            public abstract GoalTracker Clone();

            public string GoalBaseId
            {
                get
                {
                    return m_goalBaseId;
                }
            }

            public GoalBase GoalBase
            {
                get
                {
                    // Resolved through the goals vault on each access rather than stored.
                    return GoalsVault.Instance.GetGoalById(m_goalBaseId);
                }
            }

            public EGoalProgress LastProgressState
            {
                get
                {
                    return m_lastProgressState;
                }
            }

            public bool HasCompleted
            {
                get
                {
                    return m_lastProgressState == EGoalProgress.Completed ||
                            m_lastProgressState == EGoalProgress.JustCompleted;
                }
            }

            public EGoalProgress UpdateGoalProgress()
            {
                // JustCompleted is reported once: the next call moves it to Completed, and the
                // winning conditions are no longer checked.
                if (m_lastProgressState == EGoalProgress.Completed ||
                    m_lastProgressState == EGoalProgress.JustCompleted)
                {
                    // Goal was completed. Place it on Completed stage and skip checking conditions.
                    m_lastProgressState = EGoalProgress.Completed;
                    return EGoalProgress.Completed;
                }
                else
                {
                    // Otherwise the subclass result becomes the stored state, so HasCompleted
                    // turns true as soon as it returns JustCompleted.
                    m_lastProgressState = CheckWinningConditions();
                    return m_lastProgressState;
                }
            }

            public virtual void ManuallyEndGoal()
            {

            }

            protected abstract EGoalProgress CheckWinningConditions();

            public abstract string GetProgressDescription();
            public abstract string GetGoalDescription();

            public abstract void OnStart();
        }
    }

}
