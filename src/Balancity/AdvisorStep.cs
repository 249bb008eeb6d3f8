/*
 * Shows each string of m_advisorTexts through the Advisor in order and waits for it to be
 * dismissed before the next. Advisor reports the dismissal by calling OnAdvisorTextDismissed.
 * After the last text, the advisor is hidden if m_hideAdvisor is set. With an empty array nothing
 * is shown, but the hide still happens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{

	namespace LevelScript
	{

		public class AdvisorStep : BaseStep
		{
			[SerializeField]
			private Sprite m_image;

			[SerializeField]
			private string[] m_advisorTexts;

			[SerializeField]
			private Advisor.WaitMode m_waitMode;

			[SerializeField]
			private float m_customWaitTime;

			[SerializeField]
			private bool m_hideAdvisor = true;

			private bool m_advisorTextDismissed;

			public override IEnumerator Run()
			{
				foreach (string text in m_advisorTexts)
				{
					// Reset before the show call, so a callback fired synchronously inside
					// ShowLevelScriptText (a text without translation) ends the wait.
					m_advisorTextDismissed = false;
					MonoSingleton<Advisor>.Instance.ShowLevelScriptText(text, m_image, m_waitMode, m_customWaitTime, OnAdvisorTextDismissed);
					while (!m_advisorTextDismissed)
					{
						yield return null;
					}
				}
				if (m_hideAdvisor)
				{
					MonoSingleton<Advisor>.Instance.HideAdvisor();
				}
			}

			/// <summary>
			/// Passed to ShowLevelScriptText as the callback; the only thing that ends the wait
			/// loop in Run.
			/// </summary>
			public void OnAdvisorTextDismissed()
			{
				m_advisorTextDismissed = true;
			}

			public override string ToString()
			{
				// Example: three texts give "[Advisor] 3 texts".
				return string.Format("[Advisor] {0} texts", m_advisorTexts.Length);
			}
		}
	}
}
