/*
 * Waits until MainLoop's count of one block type and level has risen by m_blocksCount since the
 * step started. It can also start or reuse a manual-counter goal and report progress to it. The
 * goal's target is m_blocksCount unless m_goalOverrideTarget is zero or more. If the goal's
 * tracker is not a GoalTrackerManualCounter, the cast yields null and the step waits without
 * updating a goal.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{

namespace LevelScript
{

	public class WaitBlockStep : BaseStep
	{
		public BlockType m_waitForBlockType;
		public int m_waitForBlockLevel;
		public int m_blocksCount;
		
		[Header("Goal Tracker")]
		public bool m_goalUpdateIt = true;
		public GoalManualCounter m_goal;
		public bool m_reuseExistingGoal;
		public string m_overrideDescriptionString = string.Empty;
		public int m_goalOverrideTarget = -1;

		GoalManualCounter.GoalTrackerManualCounter m_manualTracker;

		public override IEnumerator Run()
		{
			int blockCountAtStart = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType, m_waitForBlockLevel);
			int blockCountTarget = blockCountAtStart + m_blocksCount;

			if (m_goal != null)
			{
				if (m_reuseExistingGoal)
				{
					m_manualTracker = GoalsManager.Instance.GetOrStartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter;
				}
				else
				{
					m_manualTracker = GoalsManager.Instance.StartGoal(m_goal) as GoalManualCounter.GoalTrackerManualCounter;
				}
				if (m_manualTracker != null)
				{
					// Example: m_blocksCount 3 with the override at -1 gives a target of 3; an
					// override of 5 gives 5.
					m_manualTracker.SetTargetCount(m_goalOverrideTarget < 0 ? m_blocksCount : m_goalOverrideTarget);
					if (!string.IsNullOrEmpty(m_overrideDescriptionString))
					{
						m_manualTracker.SetDescriptionLockKey(m_overrideDescriptionString);
					}
					HudMenuManager manager = (HudMenuManager)BaseMenuManager.Instance;		
					// Refreshes the HUD goal texts so the new target and description show.
					manager.m_hudGoalsContainer.UpdateDescriptions();
				}
			}

			int blockCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType, m_waitForBlockLevel);
			// A target at or below the current count, such as m_blocksCount 0, ends the step
			// without yielding.
			while (blockCount < blockCountTarget)
			{
				yield return null;

				blockCount = MonoSingleton<MainLoop>.Instance.GetBlockCount(m_waitForBlockType, m_waitForBlockLevel);

				if (m_manualTracker != null && m_goalUpdateIt)
				{
					// Progress is measured from the start count and clamped at 0: starting at 4, a
					// count of 6 reports 2, and a count of 3 reports 0.
					m_manualTracker.UpdateCount(System.Math.Max(0, blockCount - blockCountAtStart));
				}
			}
		}
	}

}
}
