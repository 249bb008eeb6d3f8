/*
 * Holds the step until the configured goal completes. The goal is started first if GoalsManager
 * has not already started it, and its tracker is then polled each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Balancity.LevelScript
{
    public class WaitGoalFinished : BaseStep
    {
        [SerializeField]
        private GoalBase m_goalBase;

        public override IEnumerator Run()
        {
            GoalBase.GoalTracker tracker = GoalsManager.Instance.GetOrStartGoal(m_goalBase);

            while (!tracker.HasCompleted)
            {
                yield return null;
            }
        }
    }
}
