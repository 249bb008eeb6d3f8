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

		public string GetNewGoalsId(GoalBase bb)
		{
			string goaldId = bb.name;

			if (goaldId == null || goaldId.Length < 1)
			{
				goaldId = "NewGoal";
			}

			foreach (GoalBase baseGoal in m_goals)
			{
				if (baseGoal != null && baseGoal.name != null && baseGoal.name.Equals(goaldId))
				{
					goaldId = goaldId + "_" + UnityEngine.Random.Range(1, 200000);
					break;
				}
			}

			return goaldId;
		}

		public GoalBase GetGoalById(string bid)
		{
			foreach (GoalBase b in m_goals)
			{
				if (b != null && b.m_goalId != null && b.m_goalId.Equals(bid))
				{
					return b;
				}
			}

			return null;
		}
	}
}
