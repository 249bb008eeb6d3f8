/*
 * Marks the scenario UID as finished in ProgressionManager, with no save made here.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class MarkLevelAsFinishedStep : BaseStep
		{
			[SerializeField]
			private string m_scenarioUID;

			public override IEnumerator Run()
			{
				MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(m_scenarioUID);
				yield return null;
			}
		}

	}

}
