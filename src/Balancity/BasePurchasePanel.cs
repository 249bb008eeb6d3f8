/*
 * Purchase dialog panel that shows a title and price, offers coin and ad purchase buttons, and
 * refreshes the shown coin balance every frame. The caller fills it with SetupBasicInformation,
 * passing the actions the buttons run. Awake binds the buttons to Buy and BuyWithAd, which call
 * whichever actions were last set. OnAddCoins stacks the store panel on top through
 * BaseMenuManager.
 */
using Balancity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class BasePurchasePanel : BaseMenuPanel
    {
        [SerializeField]
        protected Text m_titleText;

        [SerializeField]
        protected Text m_priceText;

        [SerializeField]
        protected Text m_currentCoinsBalance;

        [SerializeField]
        protected Button m_buyButton;

        /// <summary>
        /// Optional: Awake skips binding when it is unset, though SetupBasicInformation still
        /// toggles m_buyWithAdParent.
        /// </summary>
        [SerializeField]
        protected Button m_buyWithAdButton;

        [SerializeField]
        protected GameObject m_buyParent;

        [SerializeField]
        protected GameObject m_buyWithAdParent;

        protected int m_price;

        protected Action m_onBuyWithCoinsPressed;
        protected Action m_onBuyWithAdPressed;

        protected virtual void OnAwake() { }

        private void Awake() {
            m_buyButton.onClick.RemoveAllListeners();
            m_buyButton.onClick.AddListener(Buy);

            if (m_buyWithAdButton != null) {
                m_buyWithAdButton.onClick.RemoveAllListeners();
                m_buyWithAdButton.onClick.AddListener(BuyWithAd);
            }

            OnAwake();
        }

        /// <summary>
        /// Actions are replaced on each call, so a reused panel runs only the latest ones; the two
        /// flags only show or hide the button groups.
        /// </summary>
        public void SetupBasicInformation(string title, int price, Action onBuyPressed, Action onBuyWithAdPressed, bool showBuyButton, bool showAdButton)
        {
            m_titleText.text = title;
            m_price = price;
            m_priceText.text = m_price.ToString();
            m_onBuyWithCoinsPressed = onBuyPressed;
            m_onBuyWithAdPressed = onBuyWithAdPressed;
            m_buyWithAdParent.SetActive(showAdButton);
            m_buyParent.SetActive(showBuyButton);
        }
    
        private void Update () {
            // Rewritten each frame, so a balance change shows without an explicit refresh.
            m_currentCoinsBalance.text = MonoSingleton<ProgressionManager>.Instance.GetCreditsCount().ToString();
            OnUpdate();
        }

        protected virtual void OnUpdate() {
        }

        protected void Buy()
        {
            // Pressing before SetupBasicInformation, or with a null action, does nothing.
            if (m_onBuyWithCoinsPressed != null)
            {
                m_onBuyWithCoinsPressed();
            }            
        }

        protected void BuyWithAd()
        {
            if (m_onBuyWithAdPressed != null)
            {
                m_onBuyWithAdPressed();
            }            
        }

        public void OnAddCoins()
        {
            // Opens rather than transitions, so this panel stays open beneath the store panel.
            MonoSingleton<BaseMenuManager>.Instance.OpenPanelPrefab(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig().m_storeMenuPanelPrefab);
        }
    }
}
