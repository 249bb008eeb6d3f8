using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Balancity
{
    /// <summary>
    /// Runs the level's goals in up to three HUD slots: starts, updates, completes and rewards
    /// them. Not a component: MainLoop calls Update by hand while playing, and StartPlaying resets
    /// it for each level.
    /// </summary>
    public class GoalsManager
    {
        private const int SlotCount = 3;

        /// <summary>
        /// A goal the manager holds, in a HUD slot or waiting for one.
        /// </summary>
        private class ActiveGoal
        {
            public GoalBase m_goal;
            public GoalBase.GoalTracker m_tracker;
            public GameObject m_tapActor;
            public bool m_recollected;
        }

        private static readonly GoalsManager s_instance = new GoalsManager();

        private readonly ActiveGoal[] m_slots = new ActiveGoal[SlotCount];

        // Goals the level script started while every slot was taken; they run once they get one.
        private readonly List<ActiveGoal> m_waitingGoals = new List<ActiveGoal>();

        // Time.time of each goal's last win in this level, for the cooldown.
        private readonly Dictionary<string, float> m_lastWinTimes = new Dictionary<string, float>();

        private bool m_updatesBlocked;
        private float m_updatesBlockedUntil;
        private float m_newGoalsBlockedUntil;

        private GoalBase.GoalTracker[] m_globalGoalsBackup;
        private GoalBase.GoalTracker[] m_globalGoalsToRestore;

        private GoalsManager()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Never null.
        /// </summary>
        public static GoalsManager Instance
        {
            get { return s_instance; }
        }

        private static HudGoalsContainer HudGoals
        {
            get { return ((HudMenuManager)BaseMenuManager.Instance).m_hudGoalsContainer; }
        }

        public void Update()
        {
            if (m_updatesBlocked || Time.time < m_updatesBlockedUntil)
            {
                return;
            }

            HudGoalsContainer hud = HudGoals;
            for (int idx = 0; idx < SlotCount; idx++)
            {
                ActiveGoal active = m_slots[idx];
                if (active == null)
                {
                    continue;
                }

                switch (active.m_tracker.UpdateGoalProgress())
                {
                    case GoalBase.EGoalProgress.JustProgressed:
                        hud.ShowProgresForGoal(idx);
                        break;

                    case GoalBase.EGoalProgress.JustCompleted:
                        hud.GoalAchievedFor(idx);
                        CompleteGoal(active);
                        break;

                    case GoalBase.EGoalProgress.Completed:
                        // The slot is free once the banner has closed and the tap actor is popped.
                        if (hud.HasFinishedGoal(idx) && active.m_tapActor == null)
                        {
                            UnregisterCallBacks(active.m_tracker);
                            m_slots[idx] = null;
                        }
                        else if (!active.m_goal.m_autoPickup && !active.m_recollected && active.m_tapActor == null)
                        {
                            // Without auto pickup the banner waits until the reward is picked up.
                            hud.m_hudGoalDescriptions[idx].RecollectReward();
                            active.m_recollected = true;
                        }
                        break;
                }
            }

            if (Time.time >= m_newGoalsBlockedUntil)
            {
                for (int idx = 0; idx < SlotCount && m_waitingGoals.Count > 0; idx++)
                {
                    if (m_slots[idx] == null)
                    {
                        m_slots[idx] = m_waitingGoals[0];
                        m_waitingGoals.RemoveAt(0);
                        ShowNewGoal(idx);
                    }
                }

                FillFreeSlots(true);
            }
        }

        /// <summary>
        /// A loaded level keeps the trackers given to LoadGameSessionGoals.
        /// </summary>
        public void StartPlaying(bool loadedFromGameState)
        {
            m_updatesBlocked = false;
            m_updatesBlockedUntil = 0f;
            m_newGoalsBlockedUntil = 0f;

            if (!loadedFromGameState)
            {
                ReleaseGoals();
                m_lastWinTimes.Clear();

                LevelConfig level = LevelConfig.Instance;
                if (level.m_mainGoal != null)
                {
                    Hold(StartTracker(level.m_mainGoal));
                }
                if (level.m_secondaryGoals != null)
                {
                    foreach (GoalBase goal in level.m_secondaryGoals)
                    {
                        Hold(StartTracker(goal));
                    }
                }
            }

            if (m_globalGoalsToRestore != null)
            {
                // Global free-build goals go on from the last backup, not from the scene save.
                for (int idx = 0; idx < SlotCount; idx++)
                {
                    if (m_slots[idx] != null && m_slots[idx].m_goal.m_goalType == GoalBase.EGoalType.GlobalFreebuild)
                    {
                        UnregisterCallBacks(m_slots[idx].m_tracker);
                        m_slots[idx] = null;
                    }
                }
                for (int i = m_waitingGoals.Count - 1; i >= 0; i--)
                {
                    if (m_waitingGoals[i].m_goal.m_goalType == GoalBase.EGoalType.GlobalFreebuild)
                    {
                        UnregisterCallBacks(m_waitingGoals[i].m_tracker);
                        m_waitingGoals.RemoveAt(i);
                    }
                }

                foreach (GoalBase.GoalTracker tracker in m_globalGoalsToRestore)
                {
                    HoldLoaded(tracker.Clone());
                }
                m_globalGoalsToRestore = null;
            }

            if (!loadedFromGameState)
            {
                FillFreeSlots(false);
            }

            HudGoalsContainer hud = HudGoals;
            for (int idx = 0; idx < SlotCount; idx++)
            {
                if (m_slots[idx] != null)
                {
                    hud.SetupGoal(idx, m_slots[idx].m_goal, m_slots[idx].m_tracker);
                }
            }
            hud.ShowGoalsAtTheStart();
        }

        public GoalBase.GoalTracker StartGoal(GoalBase goal)
        {
            ActiveGoal active = StartTracker(goal);
            int idx = Hold(active);
            if (idx >= 0)
            {
                ShowNewGoal(idx);
            }
            return active.m_tracker;
        }

        /// <summary>
        /// The running tracker of this goal, or a newly started one.
        /// </summary>
        public GoalBase.GoalTracker GetOrStartGoal(GoalBase goal)
        {
            ActiveGoal active = FindGoal(goal.m_goalId);
            return active != null ? active.m_tracker : StartGoal(goal);
        }

        public bool IsDoingGoal(GoalBase goal)
        {
            return FindGoal(goal.m_goalId) != null;
        }

        public void ManuallyEndGoal(GoalBase goal)
        {
            ActiveGoal active = FindGoal(goal.m_goalId);
            if (active != null)
            {
                active.m_tracker.ManuallyEndGoal();
            }
        }

        /// <summary>
        /// A goal with rewards is held until its banner has closed, which is after the banner
        /// paid the coins, and its tap actor is popped.
        /// </summary>
        public bool GoalsPendingWithPrizes()
        {
            foreach (ActiveGoal active in HeldGoals())
            {
                if (active.m_goal.HasRewards)
                {
                    return true;
                }
            }
            return false;
        }

        // Pauses

        public void BlockUpdatesFor(float seconds)
        {
            m_updatesBlockedUntil = Mathf.Max(m_updatesBlockedUntil, Time.time + seconds);
        }

        public void BlockNewGoalsFor(float seconds)
        {
            m_newGoalsBlockedUntil = Mathf.Max(m_newGoalsBlockedUntil, Time.time + seconds);
        }

        public void BlockUpdates()
        {
            m_updatesBlocked = true;
        }

        public void UnblockUpdates()
        {
            m_updatesBlocked = false;
        }

        /// <summary>
        /// Description of the goal in a slot, null when the slot is empty.
        /// </summary>
        public string GetGoalDescription(int idx)
        {
            return m_slots[idx] != null ? m_slots[idx].m_tracker.GetGoalDescription() : null;
        }

        // Saving

        /// <summary>
        /// Completed goals are left out: their wins are saved by MainLoop and ProgressionManager.
        /// </summary>
        public GoalBase.GoalTracker[] GetGameSessionGoalsClone()
        {
            List<GoalBase.GoalTracker> clones = new List<GoalBase.GoalTracker>();
            foreach (ActiveGoal active in HeldGoals())
            {
                if (!active.m_tracker.HasCompleted)
                {
                    clones.Add(active.m_tracker.Clone());
                }
            }
            return clones.ToArray();
        }

        public void LoadGameSessionGoals(GoalBase.GoalTracker[] trackers)
        {
            ReleaseGoals();
            foreach (GoalBase.GoalTracker tracker in trackers)
            {
                HoldLoaded(tracker);
            }
        }

        /// <summary>
        /// Kept in memory only, so progress carries from one free-build level to the next.
        /// </summary>
        public void BackupProgress()
        {
            List<GoalBase.GoalTracker> backup = new List<GoalBase.GoalTracker>();
            foreach (ActiveGoal active in HeldGoals())
            {
                if (active.m_goal.m_goalType == GoalBase.EGoalType.GlobalFreebuild && !active.m_tracker.HasCompleted)
                {
                    backup.Add(active.m_tracker.Clone());
                }
            }
            m_globalGoalsBackup = backup.ToArray();
        }

        /// <summary>
        /// Takes effect in StartPlaying, after the scene save is loaded.
        /// </summary>
        public void RestoreProgress()
        {
            m_globalGoalsToRestore = m_globalGoalsBackup;
        }

        // Goals held

        private static ActiveGoal StartTracker(GoalBase goal)
        {
            GoalBase.GoalTracker tracker = goal.CreateTracker();
            tracker.OnStart();
            return new ActiveGoal { m_goal = goal, m_tracker = tracker };
        }

        /// <summary>
        /// Puts the goal in the first free slot and returns it, or -1 when it has to wait.
        /// </summary>
        private int Hold(ActiveGoal active)
        {
            for (int idx = 0; idx < SlotCount; idx++)
            {
                if (m_slots[idx] == null)
                {
                    m_slots[idx] = active;
                    return idx;
                }
            }
            m_waitingGoals.Add(active);
            return -1;
        }

        /// <summary>
        /// A saved tracker goes on without OnStart, so it keeps its start counts.
        /// </summary>
        private void HoldLoaded(GoalBase.GoalTracker tracker)
        {
            GoalBase goal = tracker.GoalBase;
            // Goals gone from the vault, and finished ones, are not taken back.
            if (goal == null || tracker.HasCompleted)
            {
                return;
            }
            RegisterCallBacks(tracker);
            Hold(new ActiveGoal { m_goal = goal, m_tracker = tracker });
        }

        private void ShowNewGoal(int idx)
        {
            HudGoalsContainer hud = HudGoals;
            hud.SetupGoal(idx, m_slots[idx].m_goal, m_slots[idx].m_tracker);
            hud.ShowStartGoal(idx);
        }

        private IEnumerable<ActiveGoal> HeldGoals()
        {
            foreach (ActiveGoal active in m_slots)
            {
                if (active != null)
                {
                    yield return active;
                }
            }
            foreach (ActiveGoal active in m_waitingGoals)
            {
                yield return active;
            }
        }

        private ActiveGoal FindGoal(string goalId)
        {
            foreach (ActiveGoal active in HeldGoals())
            {
                if (active.m_tracker.GoalBaseId == goalId)
                {
                    return active;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops every goal of the level; the static callback lists would otherwise keep them.
        /// </summary>
        private void ReleaseGoals()
        {
            foreach (ActiveGoal active in HeldGoals())
            {
                UnregisterCallBacks(active.m_tracker);
            }
            System.Array.Clear(m_slots, 0, SlotCount);
            m_waitingGoals.Clear();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                ReleaseGoals();
                m_globalGoalsToRestore = null;
            }
        }

        private static void RegisterCallBacks(GoalBase.GoalTracker tracker)
        {
            BaseBlock.ICreateBlockCallBack blockCallBack = tracker as BaseBlock.ICreateBlockCallBack;
            if (blockCallBack != null)
            {
                BaseBlock.RegisterCreateBlockCallBack(blockCallBack);
            }

            ChopperTarget.IChopperTargetDestroyedCallBack targetCallBack = tracker as ChopperTarget.IChopperTargetDestroyedCallBack;
            if (targetCallBack != null)
            {
                ChopperTarget.RegisterTargetDestroyedCallBack(targetCallBack);
            }
        }

        private static void UnregisterCallBacks(GoalBase.GoalTracker tracker)
        {
            BaseBlock.ICreateBlockCallBack blockCallBack = tracker as BaseBlock.ICreateBlockCallBack;
            if (blockCallBack != null)
            {
                BaseBlock.UnregisterCreateBlockCallBack(blockCallBack);
            }

            ChopperTarget.IChopperTargetDestroyedCallBack targetCallBack = tracker as ChopperTarget.IChopperTargetDestroyedCallBack;
            if (targetCallBack != null)
            {
                ChopperTarget.UnregisterTargetDestroyedCallBack(targetCallBack);
            }
        }

        // Choosing and completing

        private void FillFreeSlots(bool show)
        {
            LevelConfig level = LevelConfig.Instance;
            int limit = level.m_useConcurrentGoalsLimit ? ProgressionManager.Instance.MaxGoals : GoalsVault.Instance.m_maxGoals;
            limit = Mathf.Min(limit, SlotCount);

            int held = 0;
            foreach (ActiveGoal active in m_slots)
            {
                if (active != null)
                {
                    held++;
                }
            }

            for (int idx = 0; idx < SlotCount && held < limit; idx++)
            {
                if (m_slots[idx] != null)
                {
                    continue;
                }

                GoalBase goal = PickGoal();
                if (goal == null)
                {
                    return;
                }

                m_slots[idx] = StartTracker(goal);
                held++;
                if (show)
                {
                    ShowNewGoal(idx);
                }
            }
        }

        /// <summary>
        /// The highest m_priority among the vault goals that may start now; the first in the
        /// vault on a tie.
        /// </summary>
        private GoalBase PickGoal()
        {
            GoalBase best = null;
            foreach (GoalBase goal in GoalsVault.Instance.m_goals)
            {
                if (goal != null && (best == null || goal.m_priority > best.m_priority) && CanPick(goal))
                {
                    best = goal;
                }
            }
            return best;
        }

        private bool CanPick(GoalBase goal)
        {
            if (FindGoal(goal.m_goalId) != null)
            {
                return false;
            }

            // A won goal comes back only after its cooldown; a negative cooldown means never.
            if (ProgressionManager.Instance.HasFinishedGoal(goal.m_goalId) >= 0f)
            {
                float winTime;
                if (goal.m_coolDown < 0f ||
                    (m_lastWinTimes.TryGetValue(goal.m_goalId, out winTime) && Time.time < winTime + goal.m_coolDown))
                {
                    return false;
                }
            }

            return goal.CheckSelectionReqs();
        }

        /// <summary>
        /// Runs once per goal, on JustCompleted.
        /// </summary>
        private void CompleteGoal(ActiveGoal active)
        {
            GoalBase goal = active.m_goal;
            string goalId = active.m_tracker.GoalBaseId;

            MainLoop.Instance.MarkGameSessionGoalAsWon(goalId);
            ProgressionManager.Instance.AddFinishedGoal(goalId);
            m_lastWinTimes[goalId] = Time.time;

            if (goal.m_rewardBooster != null)
            {
                ProgressionManager.Instance.UnlockBooster(goal.m_rewardBooster);
            }

            if (goal.m_tapActorPrefab != null)
            {
                active.m_tapActor = Object.Instantiate(goal.m_tapActorPrefab);
                active.m_tapActor.GetComponent<TARewardBalloon>().GoalBase = goal;
            }

            // The level is complete with its main goal.
            GoalBase mainGoal = LevelConfig.Instance.m_mainGoal;
            if (mainGoal != null && mainGoal.m_goalId == goalId)
            {
                ((HudMenuManager)BaseMenuManager.Instance).ShowMissionFinishScreen();
            }
        }
    }
}
