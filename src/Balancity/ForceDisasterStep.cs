/*
 * Triggers one disaster of the type picked in the inspector by calling that disaster's manager.
 * The earthquake's arguments are fixed here, not configurable. Any other value does nothing. The
 * step always ends after one frame.
 */
using System.Collections;
using UnityEngine;

namespace Balancity
{

	namespace LevelScript
	{

		public class ForceDisasterStep : BaseStep
		{

			private enum DisasterType
			{
				Fire,
				Riot,
				Robbery,
				Earthquake
			}

			[SerializeField]
			private DisasterType m_type;

			public override IEnumerator Run()
			{
				switch (m_type)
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
					case DisasterType.Earthquake:
						{
							MonoSingleton<EarthquakeManager>.Instance.StartEarthquake(false, 0.2f);
						}
						break;
					default:
						{
							break;
						}
				}
				yield return null;
			}
		}

	}

}
