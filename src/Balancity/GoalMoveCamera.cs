/*
 * Defines a goal that completes when LevelScript.WaitCameraStep.Ready becomes true, with a fixed
 * localized description. The tracker holds no state beyond what GoalTracker keeps, so Clone copies
 * only the base id and the last progress state.
 */
using I2.Loc;
using UnityEngine;

namespace Balancity
{ 
    [CreateAssetMenu(fileName = "ScriptableData/Goals/NewMoveCamera", menuName = "BalancityGoals/MoveCamera")]
    public class GoalMoveCamera : GoalBase
    {
        public override GoalTracker CreateTracker()
        {
            return new GoalTrackerMoveCamera(this);
        }

        [System.Serializable]
        public class GoalTrackerMoveCamera : GoalTracker
        {
            public GoalTrackerMoveCamera(string goalBaseId, EGoalProgress lastProgressState) : base(goalBaseId, lastProgressState)
            {
            }

            public GoalTrackerMoveCamera(GoalBase goalBase) : base(goalBase)
            {
            }

            public override GoalTracker Clone()
            {
                return new GoalTrackerMoveCamera(this.GoalBaseId, this.LastProgressState);
            }

            public override void OnStart()
            {
                
            }

            protected override EGoalProgress CheckWinningConditions()
            {
                // There is no partial progress; the check reports Playing until the flag is set,
                // then JustCompleted.
                if (Balancity.LevelScript.WaitCameraStep.Ready)
                {
                    return EGoalProgress.JustCompleted;
                }

                return EGoalProgress.Playing;
            }

            public override string GetProgressDescription()
            {
                // No counter is shown for this goal, so the progress text is empty.
                return string.Empty;
            }

            public override string GetGoalDescription()
            {
                return LocalizationManager.GetTermTranslation("goal_zoom_camera");
            }
        }
    }
}
