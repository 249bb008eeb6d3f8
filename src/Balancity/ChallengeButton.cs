/*
 * Shows one challenge entry and reacts to presses on it. Init must run first, because it stores
 * the progression manager and challenge info that UpdateState and OnPressed read. UpdateState
 * derives Unavailable, Unlocked or Locked from the config and progression and then sets every
 * image to match. The "new" marker is kept as a pseudo finished level named "_" + level UID +
 * "_NEW".
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Balancity
{
	public class ChallengeButton : BasePurchasableButton
	{
		//--- BaseButton ---
        protected override void OnPressed()
        {
            // Any press records the marker, so after that UpdateState computes isNew as false; for
            // UID "c3" the stored name is "_c3_NEW".
            m_progression.AddFinishedLevel("_" + m_challengeInfo.m_levelUID + "_NEW");
            m_newIcon.SetActive(false);
            switch (m_state)
            {
                case EPurchasableState.Locked:
                   
                        // Locked challenges open the purchase panel, which receives this button.
                        PurchaseChallengePanel.ShowPurchaseChallenge(m_challengeInfo, this);
                    
                    break;

                case EPurchasableState.Unavailable:
                    m_unavailableMessageBox.OpenMessageBox();
                    break;

                case EPurchasableState.Unlocked:
					// The level path is the "Challenges/" folder plus the UID, the same term that
					// Init uses for the name.
					Loading.Instance.StartGame("Challenges/" + m_challengeInfo.m_levelUID, false);
                    break;
            }
        }

		//--- Purchasable button
		public const string kUnlockChallengeAdZoneName = "unlockChallenge";

        [Header("Challenge Button")]

        // Serialize fields: UI References
        [SerializeField]
        private GameObject m_checkmarkIconImage;

        [SerializeField]
        private MessageBox m_lockedMessageBox;

        // Private references
        private MissionsConfig.ChallengeInfo m_challengeInfo = null;

        // public interface: ChallengeButton
        public void Init(MissionsConfig.ChallengeInfo challengeInfo)
        {
            m_progression = ProgressionManager.Instance;

            m_challengeInfo = challengeInfo;

            gameObject.name = "challenge_" + challengeInfo.m_levelFileName;

            var levelNameTerm = "Challenges/" + challengeInfo.m_levelUID;
            m_purchasableNameText.text = LocalizationManager.GetTermTranslation(levelNameTerm);

            UpdateState();

            gameObject.SetActive(true);
        }

        public override void UpdateState()
        {
            // Availability is checked first, so an unavailable challenge shows as Unavailable even
            // if it has been unlocked.
            if (!m_challengeInfo.m_isAvailable)
            {
                m_state = EPurchasableState.Unavailable;
            }                  
            else if (m_progression.HasUnlockedChallenge(m_challengeInfo.m_levelUID))
			{
				m_state = EPurchasableState.Unlocked;
			}
			else
			{
				m_state = EPurchasableState.Locked;
			}

            var isLockedOrUnlocked = (m_state != EPurchasableState.Unavailable);

            m_purchasableRewardedAdImage.SetActive(m_state == EPurchasableState.UnlockeableWithVideoAd);
            m_purchasableIconImage.sprite = m_challengeInfo.m_icon;
            m_purchasableIconImage.gameObject.SetActive(m_state == EPurchasableState.Unlocked);

            m_backgroundEnabledImage.SetActive(isLockedOrUnlocked);
            m_backgroundDisabledImage.SetActive(!isLockedOrUnlocked);

            m_lockedImage.SetActive(((m_state == EPurchasableState.Locked) ||
                                    (m_state == EPurchasableState.Unavailable)));

            var isCompleted = m_progression.HasFinishedLevel(m_challengeInfo.m_levelUID);

            if (isCompleted)
            {
                m_checkmarkIconImage.SetActive(true);
            }

            var isNew = false;
            // The marker only shows on challenges that are flagged as new, not yet completed and
            // not Unavailable.
            if (m_challengeInfo.m_showNew && !isCompleted && isLockedOrUnlocked)
            {
				isNew = !m_progression.HasFinishedLevel("_" + m_challengeInfo.m_levelUID + "_NEW");
            }

            m_newIcon.SetActive(isNew);
        }
    }
}
