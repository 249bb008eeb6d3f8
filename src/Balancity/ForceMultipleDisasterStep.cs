/*
 * Triggers several disasters at once. One count is drawn and used for every listed type, in list
 * order.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{

	namespace LevelScript
	{

		/// <summary>
		/// Each type fires between the minimum and the maximum amount times, both included: min 1,
		/// max 3 gives 1, 2 or 3 each.
		/// </summary>
		public class ForceMultipleDisasterStep : BaseStep
		{

			private enum DisasterType
			{
				Fire,
				Riot,
				Robbery,
				FallenCitizen
			}

			[SerializeField]
			private DisasterType[] m_types;

			public int m_minAmount;
			public int m_maxAmount;

			public override IEnumerator Run()
			{
				// Unity's integer Random.Range excludes its upper bound, hence the + 1.
				int count = Random.Range(m_minAmount, m_maxAmount + 1);
				// Example: types [Fire, Riot] with a count of 2 start Fire, Fire, Riot, Riot. An
				// empty type array triggers nothing.
				for (int t = 0; t < m_types.Length; ++t)
				{
					for (int i = 0; i < count; ++i) {
					switch (m_types[t])
					{
						case DisasterType.Fire:
							{
								MonoSingleton<FireMgr>.Instance.StartFire();
							}
							break;
						case DisasterType.Riot:
							{
								MonoSingleton<RiotManager>.Instance.SpawnNewRiot();
							}
							break;
						case DisasterType.Robbery:
							{
								MonoSingleton<RobberyManager>.Instance.SpawnNewRobbery();
							}
							break;
						case DisasterType.FallenCitizen:
							{
								MonoSingleton<FallenCitizenManager>.Instance.SpawnCitizenOnRandomPlatform();
							}
							break;
						default:
							{
								break;
							}
					}
					}
				}
				yield return null;
			}
		}

	}

}
