using UnityEngine;
using System.Collections;

namespace Balancity
{

namespace LevelScript
{
	/// <summary>
	/// Advances the milestone and extends the camera's vertical limit to the new milestone's max
	/// height plus 5.
	/// </summary>
	internal class RaiseHeightStep : BaseStep
	{

		public override IEnumerator Run()
		{
			MonoSingleton<MainLoop>.Instance.m_currentMilestone++;
			Camera.main.GetComponent<CameraController>().ExtendVerticalLimit(MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones[MonoSingleton<MainLoop>.Instance.m_currentMilestone].m_maxHeight + 5f);
			yield return null;
		}
	}
}
}
