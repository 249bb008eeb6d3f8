/*
 * Holds the step while any goal still has a prize pending, then waits m_afterWaitTime more
 * seconds. When m_useAdvisor is set, the advisor text is shown and hidden in a cycle during the
 * wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity.LevelScript
{
    public class WaitGoalPrize: BaseStep
    {
        [Header("After getting prize")]
        [SerializeField] private float m_afterWaitTime = 1.0f;

        [Header("Advisor")]
        [SerializeField] private bool m_useAdvisor;
        [SerializeField] private Sprite m_image;
        [SerializeField] private string m_advisorText;
        [SerializeField] private Advisor.WaitMode m_waitMode;

        [SerializeField] private float m_timeToShowAdvisor = 6;
        [SerializeField] private float m_timeToHideAdvisor = 3;

        public override IEnumerator Run()
        {
            // Unscaled time keeps the advisor timing running regardless of the game's time scale.
            float time = Time.unscaledTime;
            bool showingAdvisor = false;

            while (GoalsManager.Instance.GoalsPendingWithPrizes())
            {
                if(m_useAdvisor)
                {
                    // With the defaults, the advisor appears 6 s after the start, hides 3 s later,
                    // and shows again 6 s after that. This repeats until no prizes are pending.
                    if(!showingAdvisor && Time.unscaledTime > time + m_timeToShowAdvisor)
                    {
                        MonoSingleton<Advisor>.Instance.ShowLevelScriptText(m_advisorText, m_image, m_waitMode, m_timeToHideAdvisor , null);
                        showingAdvisor = true;
                        time = Time.unscaledTime;
                    }
                    else if (showingAdvisor && Time.unscaledTime > time + m_timeToHideAdvisor)
                    {
                        MonoSingleton<Advisor>.Instance.HideAdvisor();
                        time = Time.unscaledTime;
                        showingAdvisor = false;
                    }
                }
                yield return null;
            }

            // Called whether or not the advisor was used or is showing.
            MonoSingleton<Advisor>.Instance.HideAdvisor();

            // WaitForSeconds counts scaled time, unlike the advisor timer above.
            yield return new WaitForSeconds(m_afterWaitTime);
        }
    }
}
