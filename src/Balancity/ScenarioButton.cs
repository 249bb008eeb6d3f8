/*
 * A single entry in the scenario list, bound to one ScenarioInfo. Init must run before the entry
 * is pressed, since it sets m_progression and m_info. UpdateState derives the state from
 * availability and unlock progress, then toggles the flag, icon, backgrounds, lock and "New"
 * visuals. OnPressed dispatches on that state to the purchase panel, an unavailable message, a
 * rewarded-video unlock or starting the scenario. The "New" marker is persisted as a pseudo
 * finished level named "_SN_<scene>_NEW".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
using Services;

public class ScenarioButton : BasePurchasableButton
{
    [Header("Scenario Properties")]
    [SerializeField] Image m_scenarioFlagImage = null;

    private ScenariosMenuPanel.ScenarioInfo m_info;
    /// <summary>
    /// Ad zone passed to the rewarded-video call used by the video unlock path.
    /// </summary>
    private const string unlockScenarioAdZoneName = "unlockScenario";

    public void Init(ScenariosMenuPanel.ScenarioInfo info)
    {
        m_progression = ProgressionManager.Instance;
        m_info = info;
        gameObject.name = info.m_scenarioSceneName;
        string scenarioUID = "CityName/" + info.m_scenarioSceneName;
        m_purchasableNameText.text = I2.Loc.LocalizationManager.GetTermTranslation(scenarioUID);
        UpdateState();
        gameObject.SetActive(true);
    }

    public void UnlockScenario()
    {
        m_progression.UnlockScenario(m_info.m_scenarioSceneName);
        UpdateState();
    }

    protected override void OnPressed()
    {
        // Any press records the marker, so the New icon hides now and stays hidden on later
        // UpdateState calls. For example, scene "Harbor" stores "_SN_Harbor_NEW".
        m_progression.AddFinishedLevel("_SN_" + m_info.m_scenarioSceneName + "_NEW"); 
        m_newIcon.SetActive(false);

        switch (m_state)
        {
            case EPurchasableState.Locked:
                PurchaseScenarioPanel.ShowPurchaseScenario(m_info, this);
                break;
            case EPurchasableState.Unavailable:
                m_unavailableMessageBox.OpenMessageBox();
                break;
            case EPurchasableState.UnlockeableWithVideoAd:
            {
                m_unlockVideoMessageBox.OpenMessageBox();
                // Button 0 of the message box is overridden to close the box and play the ad. Only
                // a true result logs telemetry, saves the ad time and unlocks the scenario.
                m_unlockVideoMessageBox.Panel.OverrideButtonAction(0, delegate 
                {
                    m_unlockVideoMessageBox.CloseMessageBox();
                    Balancity.Services.Ads.Show(Balancity.Services.Ads.AdType.RewardedVideo, unlockScenarioAdZoneName, (result) =>
                    {
                        if(result)
                        {
                            Balancity.Services.Telemetry.UnlockLevelVideo(m_info.m_scenarioSceneName);
                            Balancity.Services.Ads.SaveUseVideoAdTime();
                            UnlockScenario();
                        }
                    });
                });                
                break;
            }
            case EPurchasableState.Unlocked:
                Loading.Instance.StartGame("Scenarios/" + m_info.m_scenarioSceneName, true);
                break;
        }
    }

    public override void UpdateState()
    {
        // Availability is checked before unlock progress, so a scenario marked unavailable shows
        // as Unavailable even if it was unlocked earlier.
        if (!m_info.m_isAvailable)
        {
            m_state = EPurchasableState.Unavailable;
        }
        else if (m_progression.HasUnlockedScenario(m_info.m_scenarioSceneName))
        {
            m_state = EPurchasableState.Unlocked;
        }
        else
        {
            m_state = EPurchasableState.Locked;
        }

        // Both Locked and Unlocked count as available here.
        bool isAvailable = m_state != EPurchasableState.Unavailable;

        m_scenarioFlagImage.sprite = isAvailable ? m_info.m_flagSprite : m_info.m_flagSpriteDisabled;
        m_purchasableRewardedAdImage.SetActive(m_state == EPurchasableState.UnlockeableWithVideoAd);
        m_purchasableIconImage.sprite = m_info.m_scenarioSprite;
        m_purchasableIconImage.gameObject.SetActive(m_state == EPurchasableState.Unlocked);
        m_backgroundEnabledImage.SetActive(isAvailable);
        m_backgroundDisabledImage.SetActive(!isAvailable);
        // The lock image covers both the Locked and the Unavailable states.
        m_lockedImage.SetActive(m_state == EPurchasableState.Locked || m_state == EPurchasableState.Unavailable);

        bool newIcon = false;
        // New is shown only when the entry is flagged, not yet unlocked, and has never been
        // pressed.
        if (m_info.m_showNew 
           && m_state != EPurchasableState.Unlocked
           && !m_progression.HasFinishedLevel("_SN_" + m_info.m_scenarioSceneName + "_NEW"))
        {
            newIcon = true;
        }

        m_newIcon.SetActive(newIcon);
    }
}
}
