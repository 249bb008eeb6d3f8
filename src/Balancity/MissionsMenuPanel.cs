/*
 * Missions list panel. On entry it writes the finished and total challenge counts into a localized
 * template. It then rebuilds one button per configured challenge by cloning a hidden template,
 * which replaces the clones made on the previous entry.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Balancity
{
    public class MissionsMenuPanel : BaseMenuPanel
    {
        [Header("Components")]
        public GameObject m_defaultMissionIcon;
        private CanvasGroup m_canvasGroup;
        public Text m_challengesCountText;
        
        [Header("Timing")]
        public float m_showIconsTime = 0.25f;

        [Header("Animations")]
        public AnimationClip m_openAnimation;
        public AnimationClip m_closeAnimation;

        [Header("Animations - Controllers")]
        public Animator m_myAnimator;

        /// <summary>
        /// Clones made by the last PanelSequence call, kept so they can be destroyed before the
        /// next rebuild.
        /// </summary>
        GameObject[] m_challengeButtons;

        public override void OnEnterPanel()
        {
            GlobalConfig globalConfig = ProgressionManager.Instance.GetGlobalConfig();
            MissionsConfig missionsConfig = globalConfig.MissionsConfiguration;

            string challengesCount = I2.Loc.LocalizationManager.GetTermTranslation("mainmenu_challenges_count");
            // Fills the "[count]" and "[total]" placeholders of the localized term. With 3 of 10
            // challenges finished, they become 3 and 10.
            challengesCount = challengesCount.Replace("[count]", missionsConfig.GetFinishedChallengesCount().ToString());
            challengesCount = challengesCount.Replace("[total]", missionsConfig.m_challenges.Length.ToString());

            m_challengesCountText.text = challengesCount;

            // The buttons are rebuilt before the base panel entry runs.
            PanelSequence();
            base.OnEnterPanel();
        }

        public void AnimationFinished()
        {
        }

        private void PanelSequence()
        {
            GlobalConfig globalConfig = ProgressionManager.Instance.GetGlobalConfig();
            MissionsConfig missionsConfig = globalConfig.MissionsConfiguration;

            if (m_challengeButtons != null)
            {
                // Destroys the previous clones so that entering the panel again does not stack a
                // second set.
                foreach (var button in m_challengeButtons)
                {
                    Destroy(button);
                }
            }

            m_challengeButtons = new GameObject[missionsConfig.m_challenges.Length];
            // The template itself stays hidden and serves only as the source for clones. The
            // clones are placed under its parent in config order.
            m_defaultMissionIcon.SetActive(false);

            int index = 0;
            foreach (MissionsConfig.ChallengeInfo config in missionsConfig.m_challenges)
            {
                GameObject button = Instantiate(m_defaultMissionIcon, m_defaultMissionIcon.transform.parent);
                ChallengeButton challengeButton = button.GetComponent<ChallengeButton>();
                // A clone without a ChallengeButton component is still shown, but it is not
                // initialized.
                if (challengeButton)
                {
                    challengeButton.Init(config);
                }

                button.SetActive(true);
                m_challengeButtons[index] = button;
                index++;
            }
        }
    }
}
