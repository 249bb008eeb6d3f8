/*
 * Ends one chosen goal by hand through GoalsManager; a null goal does nothing.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

namespace LevelScript
{
	internal class FinishManualGoal : BaseStep
	{
		[SerializeField]
		private GoalBase m_goalToFinish;

		public override IEnumerator Run()
		{
			if (m_goalToFinish != null)
			{
				GoalsManager.Instance.ManuallyEndGoal(m_goalToFinish);
			}
			yield return null;
		}
	}
}
}
