/*
 * Sets each listed actor active, then each listed deactivate target inactive, skipping null
 * entries, all within one frame; an object in both lists ends inactive.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

namespace LevelScript
{
	internal class ActorsActivationStep : BaseStep
	{
		[SerializeField]
		private GameObject[] m_actorsToActivate;


		[SerializeField]
		private GameObject[] m_actorsToDeactivate;

		public override IEnumerator Run()
		{
			foreach (GameObject activateTarget in m_actorsToActivate)
			{
				if (activateTarget != null)
				{
					activateTarget.SetActive(true);
				}
			}
			foreach (GameObject deactivateTarget in m_actorsToDeactivate)
			{
				if (deactivateTarget != null)
				{
					deactivateTarget.SetActive(false);
				}
			}
			yield return null;
		}
	}
}
}
