/*
 * End-of-mission panel that marks the game over, grants first-time rewards and then runs a
 * scripted sequence. Start prepares the rewards, records the level as finished and launches
 * PanelSequence. That coroutine fades the panel in, counts coins up while the open animation
 * plays, and credits the coins. It then waits for the player to pick next mission or main menu,
 * plays the close animation and loads the chosen scene. The public AnimationFinished,
 * StartCoinsCount, GoToNextMission and GoToMainMenu methods move it between stages by setting
 * flags the coroutine polls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Balancity.Services;

namespace Balancity
{
    public class MissionFinishPanel : BaseMenuPanel
    {
        /// <summary>
        /// Holds one clip per reward case. PlayAnimation picks among them.
        /// </summary>
        [Serializable]
        class AnimationClipSet
        {
            [Tooltip("Animation without rewards")]
            public AnimationClip m_noRewards;

            [Tooltip("Animation with coins reward")]
            public AnimationClip m_coins;

            [Tooltip("Animation with unlockables reward")]
            public AnimationClip m_unlockables;
        }

        [Header("Components")]
        [SerializeField]
        private Text m_coinsCounter;
        [SerializeField]
        private CanvasGroup m_canvasGroup;
        [SerializeField]
        private GameObject m_unlockableUI;

        [Header("Animations")]
        [SerializeField]
        private AnimationClipSet m_openAnimations;
        [SerializeField]
        private AnimationClipSet m_closeAnimations;

        [Header("Animations - Controllers")]
        [SerializeField]
        private Animator m_myAnimator;

        [Header("Panel Specifics")]
        [SerializeField]
        private Button m_nextMissionButton;
        /// <summary>
        /// Stays empty when there is no available next mission, and in that case the next mission
        /// button is disabled.
        /// </summary>
        private string m_nextMission = string.Empty;
        /// <summary>
        /// Set by AnimationFinished and cleared by PlayAnimation. Each wait loop in PanelSequence
        /// runs until this becomes true.
        /// </summary>
        private bool m_animationFinishedFlag;
        private int m_coinsToReward = 0;
        List<Unlockable> m_unlockablesToUnlock;
        private bool m_startCoinsCount = false;
        private enum UserSelection { None, NextMission, MainMenu };
        private UserSelection m_userSelection;

        void Start()
        {
            MainLoop.Instance.SetMainLoopState(MainLoop.MainLoopState.GameOver);
            // The panel starts fully transparent and PanelSequence fades it in.
            m_canvasGroup.alpha = 0;

            m_unlockablesToUnlock = new List<Unlockable>();
            // PrepareRewards must run before AddFinishedLevel below, because it calls
            // HasFinishedLevel to tell a first completion from a replay. If the two were swapped,
            // every completion would look like a replay and grant nothing.
            PrepareRewards();

            Telemetry.LevelCompleted(m_coinsToReward);

            ProgressionManager.Instance.AddFinishedLevel(LevelConfig.Instance.m_levelUID);

            GameOverSequence.DisableHud();

            StartCoroutine(PanelSequence());

            MissionsConfig missionsConfig = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration;
            MissionsConfig.ChallengeInfo nextMission = missionsConfig.GetNextChallengeInfo(LevelConfig.Instance.m_levelUID);

            if (nextMission == null || nextMission.m_isAvailable == false)
            {
                m_nextMissionButton.interactable = false;
            }
            else
            {
                m_nextMission = nextMission.m_levelFileName;
            }

            TallyScreenPanel.ShowMayorTip();
        }


        private void PrepareRewards()
        {
            string levelUID = LevelConfig.Instance.m_levelUID;

            // never give reward for this level twice
            if (ProgressionManager.Instance.HasFinishedLevel(levelUID))
                return;

            MissionsConfig.ChallengeInfo challengeInfo = LevelConfig.Instance.ChallangeInfo;
            
            m_coinsToReward = challengeInfo.m_coinsReward;
            m_coinsCounter.text = string.Empty;

            m_unlockablesToUnlock.AddRange(challengeInfo.m_unlockables);

            GameObject lastObject = null;
            // The first unlockable reuses the existing m_unlockableUI entry, and each further one
            // is a clone placed under the same parent. So two unlockables give the template plus
            // one copy.
            foreach (Unlockable unlockable in m_unlockablesToUnlock)
            {
                if (lastObject == null)
                {
                    lastObject = m_unlockableUI;
                }
                else
                {
                    lastObject = Instantiate(m_unlockableUI, m_unlockableUI.transform.parent);
                }

                lastObject.GetComponent<MissionFinishUnlockable>().Config(unlockable);
            }
        }

        public void AnimationFinished()
        {
            m_animationFinishedFlag = true;
        }

        private void PlayAnimation(AnimationClipSet animationClips)
        {
            m_animationFinishedFlag = false;

            string animationName;

            // Priority is unlockables, then coins, then no rewards: a mission that grants both
            // coins and unlockables plays the unlockables clip.
            if (m_unlockablesToUnlock.Count > 0)
                animationName = animationClips.m_unlockables.name;
            else if (m_coinsToReward > 0)
                animationName = animationClips.m_coins.name;
            else
                animationName = animationClips.m_noRewards.name;

            m_myAnimator.Play(animationName);
        }

        IEnumerator PanelSequence()
        {
            PlayAnimation(m_openAnimations);

            m_startCoinsCount = false;
            float currentCoins = 0;
            
            while (m_animationFinishedFlag == false)
            {
                if (m_canvasGroup.alpha < 1)
                {
                    // Fades in at 2 per second of unscaled time, so the panel is opaque after
                    // about half a second even when Time.timeScale is zero.
                    m_canvasGroup.alpha += Time.unscaledDeltaTime * 2;
                }
                else
                {
                    m_canvasGroup.alpha = 1;
                }

                if (m_startCoinsCount && m_coinsToReward > 0)
                {
                    // Adds the whole reward once per unscaled second, so the count reaches the
                    // total in about one second. With 300 coins at 60 frames per second, each
                    // frame adds 5. The cap below stops it from overshooting.
                    currentCoins += m_coinsToReward * Time.unscaledDeltaTime;

                    int newValue = (int)currentCoins;
                    if (newValue > m_coinsToReward)
                        newValue = m_coinsToReward;

                    m_coinsCounter.text = newValue.ToString();
                }

                yield return null;
            }

            if (m_coinsToReward > 0)
            {
                // Credits are granted only after the open animation finishes. The label is then
                // set to the exact total in case the count-up had not reached it.
                ProgressionManager.Instance.AddCredits(m_coinsToReward);
            }

            if (m_coinsToReward > 0)
                m_coinsCounter.text = m_coinsToReward.ToString();

            m_userSelection = UserSelection.None;
            // Waits until one of the GoTo methods records a choice.
            while (m_userSelection == UserSelection.None)
            {
                yield return null;
            }

            PlayAnimation(m_closeAnimations);



            while (m_animationFinishedFlag == false)
            {
                yield return null;
            }
            switch (m_userSelection)
            {
                case UserSelection.NextMission:
                    // Loading happens only when a next mission name was stored.
                    if (!string.IsNullOrEmpty(m_nextMission))
                    {
                        ClosePanel();
                        Loading.Instance.StartGame(m_nextMission, true);
                    }
                    break;

                case UserSelection.MainMenu:
                default:
                    // Any selection other than next mission is handled as main menu.
                    BaseMenuManager.Instance.CloseAllPanels();
                    Loading.Instance.LoadMainMenu();
                    break;
            }
        }

        public void StartCoinsCount()
        {
            m_startCoinsCount = true;
        }

        public void GoToNextMission()
        {
            if (LevelConfig.Instance.m_showAdWhenFinished)
            {
                TallyScreenPanel.ShowGameOverAd();
            }

            // Only the first choice counts. Later clicks still show the ad if it is enabled, but
            // they cannot change the selection.
            if (m_userSelection == UserSelection.None)
                m_userSelection = UserSelection.NextMission;
        }

        public void GoToMainMenu()
        {
            if (LevelConfig.Instance.m_showAdWhenFinished)
            {
                TallyScreenPanel.ShowGameOverAd();
            }

            if (m_userSelection == UserSelection.None)
                m_userSelection = UserSelection.MainMenu;
        }

        public void Share()
        {
            ScenarioBasics.Instance.SharePicture();
        }
    }
}
