/*
 * Opens a purchase panel for a locked challenge and wires its coin and rewarded-video actions.
 * ShowPurchaseChallenge instantiates the panel prefab named in the store config and builds
 * closures that capture the panel, the button and the challenge. It then calls SetupChallengeInfo,
 * and only afterwards OpenPanel. A successful purchase by either path closes the panel, refreshes
 * the button's state and starts the challenge level. Reward widgets created during setup are kept
 * in a list and destroyed when the panel exits, so reopening starts from an empty reward area.
 */
namespace Balancity
{
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PurchaseChallengePanel : BasePurchasePanel
{
    public static void ShowPurchaseChallenge(MissionsConfig.ChallengeInfo challengeInfo, ChallengeButton button)
    {
        ProgressionManager progression = ProgressionManager.Instance;
        StoreConfig storeConfig = progression.GetGlobalConfig().GetStoreConfig();
        PurchaseChallengePanel panel = BaseMenuManager.Instance.InstantiatePanelPrefab(storeConfig.m_purchaseChallengePanelPrefab) as PurchaseChallengePanel;

        // Charges the challenge's unlock cost, the price shown on the panel.
        Action onBuyPressed = delegate
        {
            // UseCredits' boolean result picks the branch: on true the panel closes and the level
            // loads; on false nothing is charged here and the panel's OnAddCoins runs instead.
            if (progression.UseCredits(storeConfig.GetUnlockChallengeCost(challengeInfo)))
            {
                panel.ClosePanel();
                button.UpdateState();
                Loading.Instance.StartGame("Challenges/" + challengeInfo.m_levelUID, false); // Challenges/Levelxx
            }
            else
            {
                panel.OnAddCoins();
            }
        };
        // This false value is handed to SetupChallengeInfo and from there to SetupBasicInformation
        // as the buy-button flag.
        bool showBuyButton = false;
        bool showVideoAdButton = Balancity.Services.Ads.CanUseVideoAdAgain()
                                && Balancity.Services.Ads.IsReady(Balancity.Services.Ads.AdType.RewardedVideo, ChallengeButton.kUnlockChallengeAdZoneName);
        // The ad option also requires this challenge to be the next locked one. For example, if
        // the next locked challenge is "Level05", opening the panel for "Level07" leaves the ad
        // button non-interactable. The static string.Equals tolerates a null UID on either side.
        showVideoAdButton &= string.Equals(challengeInfo.m_levelUID, ProgressionManager.Instance.GetNextLockedChallenge().m_levelUID);
        Action onBuyWithAdPressed = delegate
        {
            // Ad availability is checked again at press time, because the value computed when the
            // panel opened may be stale by then.
            if (Balancity.Services.Ads.CanUseVideoAdAgain() 
            && Balancity.Services.Ads.IsReady(Balancity.Services.Ads.AdType.RewardedVideo, ChallengeButton.kUnlockChallengeAdZoneName))
            {                                    
                Balancity.Services.Ads.Show(Balancity.Services.Ads.AdType.RewardedVideo, ChallengeButton.kUnlockChallengeAdZoneName, (res) =>
                {     
                    // Only a completed video (res true) unlocks anything; on false the panel stays
                    // open and no ad time is saved.
                    if(res)
                    {
                        panel.ClosePanel();
                        Balancity.Services.Ads.SaveUseVideoAdTime();
                        button.UpdateState();
                        Loading.Instance.StartGame("Challenges/" + challengeInfo.m_levelUID, false); // Challenges/Levelxx
                        Balancity.Services.Telemetry.UnlockLevelVideo(challengeInfo.m_levelUID);
                    }
                });  
            }
        };

        // Setup has to run before OpenPanel so the panel is filled in when it appears.
        panel.SetupChallengeInfo(challengeInfo, onBuyPressed, onBuyWithAdPressed, showBuyButton, showVideoAdButton);
        BaseMenuManager.Instance.OpenPanel(panel);
    }

    /// <summary>
    /// SetupBasicInformation always receives true for the ad flag here. Eligibility is then applied
    /// through m_buyWithAdButton.interactable, so an ineligible ad button is still shown but cannot
    /// be pressed.
    /// </summary>
    public void SetupChallengeInfo(MissionsConfig.ChallengeInfo challengeInfo, Action onBuyPressed, Action onBuyWithAdPressed, bool showBuyButton, bool showAdButton)
    {
        // The same "Challenges/" + UID string is used both as the level path and as the
        // localization term for the title.
        string challengeUID = "Challenges/" + challengeInfo.m_levelUID;
        m_challengeScreenshot.sprite = challengeInfo.m_screenshot;

        int unlockChallengeCost = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig().GetUnlockChallengeCost(challengeInfo);
        SetupBasicInformation(I2.Loc.LocalizationManager.GetTermTranslation(challengeUID), unlockChallengeCost, onBuyPressed, onBuyWithAdPressed, showBuyButton, true);
        m_buyWithAdButton.interactable = showAdButton;

        m_rewardCoinsAmount.text = challengeInfo.m_coinsReward.ToString();

        CreateUnlockableRewards(challengeInfo);
    }

    public override void OnExitPanel()
    {
        base.OnExitPanel();

        // The widgets are destroyed and the list cleared on exit; otherwise each reopening would
        // add another set beside the old one.
        for (int i = 0, n = m_rewardsObjects.Count; i < n; ++i)
        {
            GameObject.Destroy(m_rewardsObjects[i].gameObject);
        }
        m_rewardsObjects.Clear();
    }

    [SerializeField] Image m_challengeScreenshot = null;

    [Header("Reward Element")]
    [SerializeField] Text m_rewardCoinsAmount = null;
    [SerializeField] Transform m_unlockableRewardParent = null;
    [SerializeField] UnlockableRewardWidget m_unlockableRewardPrefab = null;
    /// <summary>
    /// Holds the widgets created for the challenge currently shown; the panel owns them until
    /// OnExitPanel.
    /// </summary>
    private List<UnlockableRewardWidget> m_rewardsObjects = new List<UnlockableRewardWidget>();

    private void CreateUnlockableRewards(MissionsConfig.ChallengeInfo challengeInfo)
    {
        // A challenge with a null unlockables array gets no reward widgets.
        if (challengeInfo.m_unlockables != null)
        {
            for (int i = 0, n = challengeInfo.m_unlockables.Length; i < n; ++i)
            {
                Unlockable unlockableInfo = challengeInfo.m_unlockables[i];
                UnlockableRewardWidget rewardWidget = UnityEngine.Object.Instantiate(m_unlockableRewardPrefab, m_unlockableRewardParent, false);
                rewardWidget.SetupUnlockableReward( I2.Loc.LocalizationManager.GetTermTranslation(unlockableInfo.NameTerm), unlockableInfo.UnlockedSprite);
                // Each widget is moved to the front as it is created, so the order is reversed:
                // unlockables A, B, C end up as C, B, A, ahead of any existing children.
                rewardWidget.transform.SetAsFirstSibling();
                m_rewardsObjects.Add(rewardWidget);
            }
        }
    }
}
}
