/*
 * Records progress through the first-time flow. Start destroys the step's whole GameObject when
 * m_onlyOnFTUE is set and the FTUE is already completed. Run records a "FTUE_"-prefixed key and,
 * if m_finishFTUE is set, marks "T01" finished and autosaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Balancity.Services;

namespace Balancity
{

	namespace LevelScript
	{

		public class FTUEStep : BaseStep
		{
			[SerializeField]
			private bool m_finishFTUE;

			[SerializeField]
			private bool m_onlyOnFTUE;

			[SerializeField]
			[Tooltip("Key value to send to telemetry system")]
			private string m_analyticsKey;

			void Start()
			{
				if (m_onlyOnFTUE && MonoSingleton<ProgressionManager>.Instance.HasCompletedFTUE())
				{
					Destroy(gameObject);
				}
			}

			public override IEnumerator Run()
			{
				// Example: an analytics key of "Intro" gives "FTUE_Intro".
				string ftueKey = "FTUE_" + m_analyticsKey;
				// Telemetry is sent only when AddFinishedLevel returns true for this key.
				if (MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(ftueKey))
				{
					Telemetry.FTUEProgress(m_analyticsKey);
				}

				if (m_finishFTUE)
				{
					MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel("T01");
					MonoSingleton<MainLoop>.Instance.AutoSave();
				}
				yield return null;
			}
		}

	}

}
