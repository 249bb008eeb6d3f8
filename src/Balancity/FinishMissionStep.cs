/*
 * Shows the HUD mission-finish screen unless MainLoop is already in GameOver. In that case the
 * step ends at once.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

	namespace LevelScript
	{

		public class FinishMissionStep : BaseStep
		{
			public override IEnumerator Run()
			{
				if (MonoSingleton<MainLoop>.Instance.State != MainLoop.MainLoopState.GameOver)
				{
					HudMenuManager hudMenuManager = (HudMenuManager)BaseMenuManager.Instance;
					hudMenuManager.ShowMissionFinishScreen();
					yield return null;
				}
			}
		}

	}

}
