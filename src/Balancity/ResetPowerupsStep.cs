/*
 * Clears the temporal powerups and sets the powerup display to None.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class ResetPowerupsStep : BaseStep
		{
			public override IEnumerator Run()
			{
				MonoSingleton<PowerupMgr>.Instance.ResetTemporalPowerups();
				MonoSingleton<PowerupMgr>.Instance.ShowSinglePowerup(Powerup.EPowerupType.None);
				yield return null;
			}
		}

	}

}
