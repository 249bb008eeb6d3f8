/*
 * Shows or hides the HUD scroll helper according to m_scrollHelper.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

namespace LevelScript
{
	internal class HudItemsStep : BaseStep
	{

		public override IEnumerator Run()
		{
			// An 'as' cast, so the next line fails with a null reference if the menu manager is
			// not a HudMenuManager.
			HudMenuManager hudMenuManager = BaseMenuManager.Instance as HudMenuManager;
			hudMenuManager.m_scrollHelper.SetActive(m_scrollHelper);
			yield return null;
		}

		public bool m_scrollHelper;
	}
}
}
