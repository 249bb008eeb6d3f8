/*
 * Purchase panel for a locked scenario, paid for with the store's single default scenario price.
 * Awake binds the buy and ad buttons to Buy and BuyWithAd. ShowPurchaseScenario instantiates the
 * prefab, builds a coin-purchase closure with no ad action, sets the panel up and opens it. A
 * successful purchase closes the panel, logs telemetry and calls ScenarioButton.UnlockScenario,
 * which records the unlock and refreshes that button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Balancity
{
public class PurchaseScenarioPanel : BasePurchasePanel
{
    [SerializeField] private Image m_scenarioIconImage = null;
    [SerializeField] private Image m_scenarioFlagImage = null;

    private void Awake()
    {
        // Listeners added from code are removed first so that each button is bound to its handler
        // once. The ad button may be absent from the prefab, hence the null check.
        m_buyButton.onClick.RemoveAllListeners();
        m_buyButton.onClick.AddListener(Buy);

        if(m_buyWithAdButton != null)
        {
            m_buyWithAdButton.onClick.RemoveAllListeners();
            m_buyWithAdButton.onClick.AddListener(BuyWithAd);
        }
    }

    public static void ShowPurchaseScenario(ScenariosMenuPanel.ScenarioInfo info, ScenarioButton button)
    {
        ProgressionManager progression = ProgressionManager.Instance;
        StoreConfig storeConfig = progression.GetGlobalConfig().GetStoreConfig();
        PurchaseScenarioPanel panel = BaseMenuManager.Instance.InstantiatePanelPrefab(storeConfig.m_purchaseScenarioPanelPrefab) as PurchaseScenarioPanel;
        Action onBuyPressed = delegate
        {
            if (progression.UseCredits(storeConfig.m_defaultScenarioCoinsValue))
            {
                panel.ClosePanel();
                Balancity.Services.Telemetry.BuyScenario(info.m_scenarioSceneName, storeConfig.m_defaultScenarioCoinsValue);
                button.UnlockScenario();
            }
            else
            {
                panel.OnAddCoins();
            }
        };
        // The buy button is shown and the ad button hidden, with a null ad action.
        panel.SetupScenarioInfo(info, onBuyPressed, null, true, false);
        BaseMenuManager.Instance.OpenPanel(panel);
    }

    public void SetupScenarioInfo(ScenariosMenuPanel.ScenarioInfo info, Action onBuyPressed, Action onBuyWithAdPressed, bool showBuyButton = true, bool showAdButton = false)
    {
        // This is the same "CityName/" term that ScenarioButton uses for its label.
        string scenarioUID = "CityName/" + info.m_scenarioSceneName;

        m_scenarioFlagImage.gameObject.SetActive(true);
        m_scenarioFlagImage.sprite = info.m_flagSprite;

        m_scenarioIconImage.sprite = info.m_scenarioSprite;

        // Every scenario shares this one price, which is the same value the onBuyPressed closure
        // charges.
        int defaultScenarioCost = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig().m_defaultScenarioCoinsValue;
        SetupBasicInformation(I2.Loc.LocalizationManager.GetTermTranslation(scenarioUID), defaultScenarioCost, onBuyPressed, onBuyWithAdPressed, showBuyButton, showAdButton);
    }
}
}
