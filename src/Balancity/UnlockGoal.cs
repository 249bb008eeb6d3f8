/*
 * A goal starter that LevelConfig.RunSteps finds beside a step and calls after waiting m_delay
 * seconds.
 */
using UnityEngine;

namespace Balancity
{
	internal class UnlockGoal  : MonoBehaviour
	{ 
		[SerializeField] 
		private GoalBase m_goalToUnlock;
		public float m_delay;
		public bool m_checkUnique;

		public void StartGoal()
		{
			if (m_goalToUnlock != null)
			{
				// With m_checkUnique set, a goal GoalsManager reports as in progress is not
				// started again.
				if(m_checkUnique){
					if(GoalsManager.Instance.IsDoingGoal(m_goalToUnlock)){
						return;
					}
				}
				GoalsManager.Instance.StartGoal(m_goalToUnlock);

			}
		}
	}
}
