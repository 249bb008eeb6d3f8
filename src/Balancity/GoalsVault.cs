using System;
using UnityEngine;

namespace Balancity
{
	[CreateAssetMenu(fileName = "ScriptableData/Goals/NewVault", menuName = "BalancityGoals/GoalsVault")]
	public class GoalsVault : ScriptableObject
	{
		private const string GoalsPath = "ScriptableData/Goals";
		private static bool s_loaded;

		public static GoalsVault Instance
		{
			get
			{
				if (s_instance == null)
				{
					if (!s_loaded)
					{
						Resources.LoadAll(GoalsPath);
						GoalsVault[] resources = Resources.FindObjectsOfTypeAll<GoalsVault>();
						if (resources.Length > 0)
						{
							s_instance = resources[0];
						}

						s_loaded = true;
					}
					else
					{
						GoalsVault[] resources = Resources.FindObjectsOfTypeAll<GoalsVault>();
						if (resources.Length > 0)
						{
							s_instance = resources[0];
						}
					}
				}

				if (s_instance == null)
				{
#if NOT_UNITY3D
					NLogger.Error("GoalsVault instance is null. Attach an GoalsVault to the game object");
#endif
				}

				return s_instance;
			}
		}

		private static GoalsVault s_instance = null;

		public GoalBase[] m_goals;
		public int m_maxGoals;

		public string GetNewGoalsId(GoalBase goal)
		{
			string goalId = goal.name;

			if (goalId == null || goalId.Length < 1)
			{
				goalId = "NewGoal";
			}

			foreach (GoalBase baseGoal in m_goals)
			{
				if (baseGoal != null && baseGoal.name != null && baseGoal.name.Equals(goalId))
				{
					goalId = goalId + "_" + UnityEngine.Random.Range(1, 200000);
					break;
				}
			}

			return goalId;
		}

		public GoalBase GetGoalById(string goalId)
		{
			foreach (GoalBase goal in m_goals)
			{
				if (goal != null && goal.m_goalId != null && goal.m_goalId.Equals(goalId))
				{
					return goal;
				}
			}

			return null;
		}
	}
}
