/*
 * Mission-select icon. Init looks up a level in the missions config and sets its sprite, lock,
 * finished check or not-available state. Press then either starts the level through the main menu
 * manager or shows a localized message box. Update fades the icon's canvas group in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class MissionIcon : MonoBehaviour
    {
        [Header("Components")]
        public Image m_icon;
        public GameObject m_lock;
        public CanvasGroup m_group;
        public GameObject m_notAvailable;
        public MessageBoxPanel m_messageBox;
        public GameObject m_check;

        private string m_levelUID;
        private string m_levelToLoad;
        /// <summary>
        /// True for empty slots and for missions still blocked by their predecessor. Press will not
        /// start the level while this is set.
        /// </summary>
        private bool m_isLocked;

        public void Init(string levelUID)
        {
            // An empty UID means an empty slot: the icon is made fully transparent, the lock is
            // hidden and the not-available marker is shown.
            if (string.IsNullOrEmpty(levelUID))
            {
                m_lock.SetActive(false);
                Color invisibleColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                m_icon.color = invisibleColor;
                m_notAvailable.SetActive(true);
                m_isLocked = true;
            }
            else
            {
                GlobalConfig globalConfig = ProgressionManager.Instance.GetGlobalConfig();
                MissionsConfig missionsConfig = globalConfig.MissionsConfiguration;
                m_isLocked = false;

                string previousMissionUID = string.Empty;
                // Walks the challenges in config order and remembers the UID of the entry just
                // before the match, so unlocking depends only on the direct predecessor.
                foreach (MissionsConfig.ChallengeInfo config in missionsConfig.m_challenges)
                {
                    if (string.Equals(levelUID, config.m_levelUID))
                    {
                        m_levelUID = config.m_levelUID;
                        m_levelToLoad = config.m_levelFileName;
                        m_icon.sprite = config.m_icon;
                        Color opaqueColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        m_icon.color = opaqueColor;
                        m_isLocked = false;

                        bool isFinished = ProgressionManager.Instance.HasFinishedLevel(m_levelUID);

                        // The mission is locked only when there is a predecessor, that predecessor
                        // is unfinished, and this mission is unfinished too. With A, B, C where
                        // only A is finished, B is open and C is locked. The first challenge is
                        // never locked, and a finished mission stays open even if its predecessor
                        // is not finished.
                        if (!string.IsNullOrEmpty(previousMissionUID) && !ProgressionManager.Instance.HasFinishedLevel(previousMissionUID) && isFinished == false)
                        {
                            m_lock.SetActive(true);
                            m_isLocked = true;
                            Color dimColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                            m_icon.color = dimColor;
                        }

                        if (isFinished)
                        {
                            m_check.SetActive(true);
                        }

                        break;
                    }

                    previousMissionUID = config.m_levelUID;
                }

            }
        }

        public void Press()
        {
            // Not-available is checked first, so an empty slot always shows the coming-soon
            // message.
            if (m_notAvailable.activeInHierarchy)
            {
                m_messageBox.UpdateInfo1("selectChallenge_comming_soon", "generic_ok");
                m_messageBox.OpenPanel();
            }
            else if (!m_isLocked)
            {
                (BaseMenuManager.Instance as MainMenuManager).StartGame(m_levelToLoad);
            }
            else
            {
                m_messageBox.UpdateInfo1("selectChallenge_locked", "generic_ok");
                m_messageBox.OpenPanel();
            }
        }

        //Semi hack to get more of a fade in effect for panel
        public void Update()
        {
            if (m_group != null)
            {
                // Raises alpha by 4 per unscaled second, clamped at 1, so a group that starts at 0
                // is opaque after a quarter second.
                m_group.alpha = m_group.alpha + Time.unscaledDeltaTime * 4.0f;
                m_group.alpha = System.Math.Min(m_group.alpha, 1.0f);
            }
        }
    }
}
