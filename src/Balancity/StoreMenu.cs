/*
 * Drives the in-app store panel as a small state machine polled in Update. Entering starts store
 * initialization with a 20-second timeout behind a working screen. When the store reports ready,
 * the offer cards for this panel's category are rebuilt from the global store config. On failure
 * or timeout, an error message box is shown. An offer card calls PurchaseIAP, which waits on the
 * store's purchase state and then either grants every item of the offer or shows the failure box.
 * Closing the init-failure dialog schedules the panel to close once it is current again.
 */
using UnityEngine;
using Balancity.Services;
using UnityEngine.UI;
using Balancity;
using Welsarex;

namespace Balancity
{
    public class StoreMenu : BaseMenuPanel
    {
        /// <summary>
        /// WaitingForUserAction is the idle state. Update has no case for it, so nothing is polled
        /// until a purchase or dialog action changes the state.
        /// </summary>
        private enum EState
        {
            Init,
            GettingStoreInformation,
            WaitingForUserAction,
            WaitingForPurchase,
            CloseTheDialog
        }

        [Header("Store Menu")]
        [SerializeField]
        private StoreConfig.EOfferCategory m_offersCategory;
        [SerializeField]
        private GameObject m_offerCardsRef;
        [SerializeField]
        private GameObject m_workingScreen;
        [SerializeField]
        private MessageBox m_msgBoxPurchaseSucessfull;
        [SerializeField]
        private MessageBox m_msgBoxPurchaseFailed;
        [SerializeField]
        private MessageBox m_msgBoxInitFailed;

        private EState m_state;
        private StoreConfig.StoreOffer m_purchaseOffer;

        /// <summary>
        /// Seconds left before giving up on initialization. A negative value means no timeout is
        /// running, so Update stops counting once it drops below zero.
        /// </summary>
        private float m_timeOutTimer = -1.0f;

        override public void OnEnterPanel()
        {
            base.OnEnterPanel();
            m_state = EState.GettingStoreInformation;
            m_timeOutTimer = 20.0f;
            ShowWorkingScreen();
            GameServices.GameStore.InitializePurchasing();
        }

        void ShowWorkingScreen()
        {
            if(m_workingScreen)
            {
                m_workingScreen.SetActive(true);
                // The back button is locked only while the working screen exists and is shown.
                m_backButton.interactable = false;
            }
        }

        void HideWorkingScreen()
        {
            if (m_workingScreen)
            {
                m_workingScreen.SetActive(false);
                m_backButton.interactable = true;
            }
        }

        private void Update()
        {
            GameStore store = GameServices.GameStore;
            GameStore.EState state = store.State;

            switch (m_state)
            {
                case EState.GettingStoreInformation:
                    if (state == GameStore.EState.Ready)
                    {
                        OnGettingStoreInformation();
                    }
                    else if (state == GameStore.EState.InitializationFailed)
                    {
                        OnFailInitialization();
                    }
                    else if (m_timeOutTimer >= 0)
                    {
                        // Unscaled time keeps the timeout running even when the game's time scale
                        // is slowed or zero. For example, at 60 fps about 1200 frames pass before
                        // 20 seconds run out.
                        m_timeOutTimer -= Time.unscaledDeltaTime;
                        if(m_timeOutTimer < 0)
                        {
                            // On timeout, the init-failure box is reused with the "store_timeout"
                            // message key instead of the store's own failure key.
                            HideWorkingScreen();
                            m_state = EState.WaitingForUserAction;
                            m_msgBoxInitFailed.OpenMessageBox();
                            m_msgBoxInitFailed.Panel.UpdateMsgText("store_timeout");
                        }
                    }
                    break;
                case EState.WaitingForPurchase:
                    if (store.PurchaseState == GameStore.EPurchaseState.PurchaseSucceed)
                    {
                        ExecutePurchase();
                    }
                    else if (store.PurchaseState == GameStore.EPurchaseState.PurchaseFailed)
                    {
                        FailPurchase();
                    }
                    break;
                case EState.CloseTheDialog:
                    // The close is deferred until this panel is the manager's current panel again,
                    // so it is not attempted while another panel is still current.
                    if (MonoSingleton<BaseMenuManager>.Instance.CurrentPanel == this)
                    {
                        ClosePanel();
                        // Hiding after the close re-enables the back button, which
                        // CloseInitFailureDialog locked by showing the working screen.
                        HideWorkingScreen();
                        m_state = EState.WaitingForUserAction;
                    }
                    break;
            }
        }

        private void OnFailInitialization()
        {
            HideWorkingScreen();
            m_state = EState.WaitingForUserAction;
            m_msgBoxInitFailed.OpenMessageBox();
            m_msgBoxInitFailed.Panel.UpdateMsgText(GameServices.GameStore.GetInitalizationFailureLocKey());
        }

        public void CloseInitFailureDialog()
        {
            m_msgBoxInitFailed.CloseMessageBox();
            ShowWorkingScreen();
            // Showing the working screen blocks the back button until Update performs the deferred
            // close.
            m_state = EState.CloseTheDialog;
        }

        private void OnGettingStoreInformation()
        {
            // Destroy old store widgets
            int numChildObjects = m_offerCardsRef.transform.childCount;
            // Children are destroyed from the last index down using the count read beforehand, so
            // cards from an earlier visit are not duplicated on re-entry.
            while (numChildObjects > 0)
            {
                --numChildObjects;
                Destroy(m_offerCardsRef.transform.GetChild(numChildObjects).gameObject);
            }

            // Instanciate new store widgets
            StoreConfig storeConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig();

            foreach (StoreConfig.StoreOffer so in storeConfig.m_storeOffers)
            {
                // Offers outside this panel's configured category are skipped.
                if (so.m_category != m_offersCategory)
                    continue;

                string title = GameServices.GameStore.GetProductTitle(so.m_productId);
                // An offer whose product has no title from the store gets no card.
                if (title == null)
                    continue;

                // Create asset instance
                GameObject obj = Instantiate<GameObject>(so.m_cardPrefab, m_offerCardsRef.transform);
                if (obj != null)
                {
                    obj.transform.localScale = new Vector3(0.9714845f, 0.9714845f, 1);
                    StoreOfferCard soc = obj.GetComponent<StoreOfferCard>();
                    if (soc != null)
                    {
                        soc.Setup(this, so);
                        JALVIRIATools.UIChangeText(soc.m_offerTitle, title);
                        JALVIRIATools.UIChangeText(soc.m_offerPrice, GameServices.GameStore.GetProductPriceString(so.m_productId));
                        JALVIRIATools.UIChangeImageSprite(soc.m_offerLogo, so.m_sprite);
                        // Configure IAP card items
                        int i = 0;
                        foreach (StoreConfig.StoreOfferItem item in so.m_items)
                        {
                            // Items beyond the card's slot count are dropped. For example, 4 items
                            // on a 3-slot card show only the first 3.
                            if (i >= soc.m_itemReferences.GetLength(0))
                                break;
                            // The "#,##0" format groups thousands with no decimals, so 12500 shows
                            // as 12,500 under a culture that uses commas.
                            JALVIRIATools.UIChangeText(soc.m_itemReferences[i].m_itemCount, item.m_amount.ToString("#,##0"));
                            JALVIRIATools.UIChangeImageSprite(soc.m_itemReferences[i].m_itemLogo, item.m_icon);
                            ++i;
                        }
                        // Disable empty slot items
                        for(; i < soc.m_itemReferences.GetLength(0); ++i)
                        {
                            // Slots left after the items are hidden. For example, 3 slots and 1
                            // item leaves slots 1 and 2 switched off.
                            soc.m_itemReferences[i].m_itemCount.SetActive(false);
                            soc.m_itemReferences[i].m_itemLogo.SetActive(false);
                        }
                    } 
                }
            }

            HideWorkingScreen();
            m_state = EState.WaitingForUserAction;
        }

        public void PurchaseIAP(StoreConfig.StoreOffer so)
        {
            // The offer is kept so ExecutePurchase knows what to grant once the store reports
            // success.
            m_purchaseOffer = so;

            // If BuyProductID returns false, the state is left as it is, so Update polls nothing
            // for this purchase.
            if (GameServices.GameStore.BuyProductID(so.m_productId))
            {
                if (m_workingScreen)
                {
                    // Unlike ShowWorkingScreen, this leaves the back button's interactable state
                    // unchanged.
                    m_workingScreen.SetActive(true);
                }
                m_state = EState.WaitingForPurchase;
            }
        }

        public void FailPurchase()
        {
            HideWorkingScreen();
            m_state = EState.WaitingForUserAction;
            m_msgBoxPurchaseFailed.OpenMessageBox();
            m_msgBoxPurchaseFailed.Panel.UpdateMsgText(GameServices.GameStore.GetPurchaseFailureLocKey());
        }

        public void ExecutePurchase()
        {
            HideWorkingScreen();

            // Each item is granted according to its type. Coin and mayor-tip grants also report
            // the last purchased product to telemetry.
            foreach (StoreConfig.StoreOfferItem item in m_purchaseOffer.m_items)
            {
                switch (item.m_type)
                {
                    case StoreConfig.EItemType.Coins:
                        MonoSingleton<ProgressionManager>.Instance.AddCredits(item.m_amount);
                        Services.Telemetry.BuyCoins(item.m_amount, GameServices.GameStore.GetLastPurchasedProduct());
                        break;
                    case StoreConfig.EItemType.Powerup:
                        MonoSingleton<ProgressionManager>.Instance.AddPowerups(item.m_powerupType, item.m_amount);
                        // Powerup counts are refreshed only when a PowerupMgr instance exists.
                        if (MonoSingleton<PowerupMgr>.Instance != null)
                        {
                            MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();
                        }
                        Services.Telemetry.BuyPowerup(item.m_powerupType.ToString(), item.m_amount, 0);
                        break;
                    case StoreConfig.EItemType.MayorTip:
                        MonoSingleton<ProgressionManager>.Instance.SetTokenMayorTips();
                        Services.Telemetry.BuyMayorTip(m_purchaseOffer.m_productId,GameServices.GameStore.GetLastPurchasedProduct());
                        break;
                }
            }

            // Leaving WaitingForPurchase stops Update from granting the same purchase again on the
            // next frame while the store still reports success.
            m_state = EState.WaitingForUserAction;
            m_msgBoxPurchaseSucessfull.OpenMessageBox();
        }
    }
}
