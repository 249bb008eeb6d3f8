/*
 * Grants m_count temporal powerups of one type, then shows that type in the powerup display.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class GivePowerupsStep : BaseStep
		{
			[SerializeField]
			private Powerup.EPowerupType m_type;
			[SerializeField]
			private int m_count = 1;

			public override IEnumerator Run()
			{
				MonoSingleton<PowerupMgr>.Instance.AddTemporalPowerups(m_type, m_count);
				MonoSingleton<PowerupMgr>.Instance.ShowSinglePowerup(m_type);
				yield return null;
			}
		}

	}

}
