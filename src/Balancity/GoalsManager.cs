namespace Balancity
{
    /// <summary>
    /// Runs the level's goals in up to three HUD slots: starts, updates, completes and rewards
    /// them. Not a component: MainLoop calls Update by hand while playing, and StartPlaying resets
    /// it for each level.
    /// </summary>
    public class GoalsManager
    {
        /// <summary>
        /// Never null.
        /// </summary>
        public static GoalsManager Instance
        {
            get { throw new System.NotImplementedException(); }
        }

        public void Update()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// A loaded level keeps the trackers given to LoadGameSessionGoals.
        /// </summary>
        public void StartPlaying(bool loadedFromGameState)
        {
            throw new System.NotImplementedException();
        }

        public GoalBase.GoalTracker StartGoal(GoalBase goal)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The running tracker of this goal, or a newly started one.
        /// </summary>
        public GoalBase.GoalTracker GetOrStartGoal(GoalBase goal)
        {
            throw new System.NotImplementedException();
        }

        public bool IsDoingGoal(GoalBase goal)
        {
            throw new System.NotImplementedException();
        }

        public void ManuallyEndGoal(GoalBase goal)
        {
            throw new System.NotImplementedException();
        }

        public bool GoalsPendingWithPrizes()
        {
            throw new System.NotImplementedException();
        }

        // Pauses

        public void BlockUpdatesFor(float seconds)
        {
            throw new System.NotImplementedException();
        }

        public void BlockNewGoalsFor(float seconds)
        {
            throw new System.NotImplementedException();
        }

        public void BlockUpdates()
        {
            throw new System.NotImplementedException();
        }

        public void UnblockUpdates()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Description of the goal in a slot, null when the slot is empty.
        /// </summary>
        public string GetGoalDescription(int idx)
        {
            throw new System.NotImplementedException();
        }

        // Saving

        public GoalBase.GoalTracker[] GetGameSessionGoalsClone()
        {
            throw new System.NotImplementedException();
        }

        public void LoadGameSessionGoals(GoalBase.GoalTracker[] trackers)
        {
            throw new System.NotImplementedException();
        }

        public void BackupProgress()
        {
            throw new System.NotImplementedException();
        }

        public void RestoreProgress()
        {
            throw new System.NotImplementedException();
        }
    }
}
