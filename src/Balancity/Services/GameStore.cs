/*
 * Drives in-app purchases through Unity IAP as its IStoreListener, exposing state enums that
 * callers poll instead of events. InitializePurchasing registers each configured store offer as a
 * consumable product and starts asynchronous setup, which ends in OnInitialized (Ready) or
 * OnInitializeFailed. BuyProductID starts one purchase at a time and remembers its product ID; the
 * store then calls ProcessPurchase, which checks the receipt against that ID, or OnPurchaseFailed.
 * Callers read State and PurchaseState and turn failure reasons into localization keys through the
 * two lookup maps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Balancity.Services
{
    public class GameStore : IStoreListener
    {
        public enum EState
        {
            NotInitialized,
            Initializing,
            Ready,
            InitializationFailed,
        }

        public enum EPurchaseState
        {
            None,
            Purchasing,
            PurchaseFailed,
            PurchaseSucceed
        }

        /// <summary>
        /// Static, so the controller and extension provider set by OnInitialized are shared by
        /// every GameStore instance; they are null until the store is Ready, and each method that
        /// reads them checks IsInitialized first.
        /// </summary>
        private static IStoreController s_storeController;
        private static IExtensionProvider s_storeExtensionProvider;

        EState m_state;
        /// <summary>
        /// Defaults to None; after a purchase it stays at PurchaseSucceed or PurchaseFailed until
        /// the next BuyProductID, so callers can poll it.
        /// </summary>
        EPurchaseState m_purchaseState;
        /// <summary>
        /// Reported until OnInitializeFailed stores the real reason.
        /// </summary>
        InitializationFailureReason m_initializationError = InitializationFailureReason.AppNotKnown;
        /// <summary>
        /// Both maps stay empty until InitializePurchasing fills them, so the LocKey lookups need
        /// that call first.
        /// </summary>
        Dictionary<InitializationFailureReason, string> m_initErrorMsgs = new Dictionary<InitializationFailureReason, string>();
        PurchaseFailureReason m_lastPurchaseReason;
        Dictionary<PurchaseFailureReason, string> m_errorMsgs = new Dictionary<PurchaseFailureReason, string>();
        /// <summary>
        /// Set by BuyProductID and compared with every receipt's product ID in ProcessPurchase.
        /// </summary>
        string m_purchasingProductId;
        Product m_lastPurchasedProduct;

        CrossPlatformValidator m_validator;

        public GameStore()
        {
            m_state = EState.NotInitialized;
        }

        public EState State
        {
            get
            {
                return m_state;
            }
        }

        public InitializationFailureReason InitializationError
        {
            get
            {
                return m_initializationError;
            }
        }

        public string GetInitalizationFailureLocKey()
        {
            // Throws KeyNotFoundException if InitializePurchasing hasn't filled the map or the
            // stored reason is not one of the three mapped.
            return m_initErrorMsgs[m_initializationError];
        }

        public EPurchaseState PurchaseState
        {
            get
            {
                return m_purchaseState;
            }
        }

        public string GetPurchaseFailureLocKey()
        {
            // Same lookup for purchase failures; only the seven reasons mapped in
            // InitializePurchasing are found, and m_lastPurchaseReason holds the enum's zero value
            // until a purchase fails.
            return m_errorMsgs[m_lastPurchaseReason];
        }

        public Product GetLastPurchasedProduct()
        {
            return m_lastPurchasedProduct;
        }

        /// <summary>
        /// Only starts setup from NotInitialized or InitializationFailed, so a setup already in
        /// progress or finished is not restarted.
        /// </summary>
        void Init()
        {
            if (m_state == EState.NotInitialized || m_state == EState.InitializationFailed)
            {
                InitializePurchasing();
            }
        }

        public void InitializePurchasing()
        {
            // Only the Ready state returns early here, unlike Init, which also skips Initializing.
            if (IsInitialized())
            {
                return;
            }

            m_initErrorMsgs[InitializationFailureReason.PurchasingUnavailable] = "store_DevicePurchasingUnavailable";
            m_initErrorMsgs[InitializationFailureReason.NoProductsAvailable] = "store_NoProductsAvailable";
            m_initErrorMsgs[InitializationFailureReason.AppNotKnown] = "store_AppNotKnown";

            m_errorMsgs[PurchaseFailureReason.PurchasingUnavailable] = "store_PurchasingUnavailable";
            m_errorMsgs[PurchaseFailureReason.ExistingPurchasePending] = "store_ExistingPurchasePending";
            m_errorMsgs[PurchaseFailureReason.ProductUnavailable] = "store_ProductUnavailable";
            m_errorMsgs[PurchaseFailureReason.SignatureInvalid] = "store_SignatureInvalid";
            m_errorMsgs[PurchaseFailureReason.UserCancelled] = "store_UserCancelled";
            m_errorMsgs[PurchaseFailureReason.PaymentDeclined] = "store_PaymentDeclined";
            m_errorMsgs[PurchaseFailureReason.Unknown] = "store_Unknown";
            


            // Set before the asynchronous call so Init won't start setup again while waiting for
            // the listener callbacks.
            m_state = EState.Initializing;
            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            //IAP List
            StoreConfig storeConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig();
            // Offers with an empty product ID are skipped, so they are never registered and
            // BuyProductID refuses them because WithID finds no product.
            foreach (StoreConfig.StoreOffer storeOffer in storeConfig.m_storeOffers)
            {
                if (string.IsNullOrEmpty(storeOffer.m_productId))
                {
                    continue;
                }

                // Each ID is registered as Consumable, so the same offer can be bought repeatedly.
                builder.AddProduct(storeOffer.m_productId, ProductType.Consumable);
            }

            // The validator checks receipts against this app's identifier and is used in
            // ProcessPurchase.
            m_validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        private bool IsInitialized()
        {
            return m_state == EState.Ready;
        }

        /// <summary>
        /// The three product getters share this pattern: null is returned when the store isn't
        /// Ready, the ID is unknown or the product is unavailable to purchase.
        /// </summary>
        public string GetProductTitle(string productId)
        {
            if (IsInitialized())
            {
                Product product = s_storeController.products.WithID(productId);
                if (product != null &&
                    product.availableToPurchase)
                {
                    return product.metadata.localizedTitle;
                }
            }
            return null;
        }

        public string GetProductPriceString(string productId)
        {
            if (IsInitialized())
            {
                Product product = s_storeController.products.WithID(productId);
                if (product != null &&
                    product.availableToPurchase)
                {
                    return product.metadata.localizedPriceString;
                }
            }
            return null;
        }

        public string GetProductDescription(string productId)
        {
            if (IsInitialized())
            {

                Product product = s_storeController.products.WithID(productId);
                if (product != null &&
                    product.availableToPurchase)
                {
                    return product.metadata.localizedDescription;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when a purchase was started; the outcome arrives later through
        /// ProcessPurchase or OnPurchaseFailed. A second call while Purchasing returns false, which
        /// keeps m_purchasingProductId tied to the one pending purchase.
        /// </summary>
        public bool BuyProductID(string productId)
        {
            if (IsInitialized() && PurchaseState != EPurchaseState.Purchasing)
            {
                Product product = s_storeController.products.WithID(productId);
                if (product != null &&
                    product.availableToPurchase)
                {
                    m_purchaseState = EPurchaseState.Purchasing;
                    m_purchasingProductId = product.definition.id;
                    s_storeController.InitiatePurchase(product);
                    return true;
                }
                return false;
            }
            return false;
        }
		
        /// <summary>
        /// Restoration only runs on iPhone and macOS players and only once the store is Ready;
        /// restored products arrive through ProcessPurchase, and the completion callback is
        /// ignored.
        /// </summary>
        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // Fetch the Apple store-specific subsystem.
                var apple = s_storeExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                });
            }
        }
		
		#region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Overall Purchasing system, configured with products for this application.
            s_storeController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            s_storeExtensionProvider = extensions;

            // Ready is set only after the controller is stored, since IsInitialized guards every
            // use of s_storeController.
            m_state = EState.Ready;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            m_state = EState.InitializationFailed;
            m_initializationError = error;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            try
            {
                // Validate throws IAPSecurityException for receipts that fail validation; the loop
                // then treats any receipt whose product ID differs from the pending one the same
                // way, so both cases end in the catch.
                IPurchaseReceipt[] receipts = m_validator.Validate(args.purchasedProduct.receipt);

                foreach (IPurchaseReceipt productReceipt in receipts)
                {
                    if (m_purchasingProductId != productReceipt.productID)
                    {
                        throw new IAPSecurityException("product ID mismatch, invalid receipt contents: " + m_purchasingProductId + "/" + productReceipt.productID);
                    }
                }
                // We handle both the consumption of the purchased item and checking the
                // store-signed receipts to ensure the transaction record is authentic.
            }
            catch (IAPSecurityException)
            {
                m_lastPurchaseReason = PurchaseFailureReason.SignatureInvalid;
                m_purchaseState = EPurchaseState.PurchaseFailed;
                // Returns Complete even on failure, so the transaction is finished with the store
                // and only PurchaseState records the failure.
                return PurchaseProcessingResult.Complete;
            }

            // Reached only when every receipt matched; the product is kept for
            // GetLastPurchasedProduct.
            m_purchaseState = EPurchaseState.PurchaseSucceed;
            m_lastPurchasedProduct = args.purchasedProduct;

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed. 
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Records the store's reason for GetPurchaseFailureLocKey and ends the Purchasing state so
        /// BuyProductID accepts a new purchase.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            m_lastPurchaseReason = failureReason;
            m_purchaseState = EPurchaseState.PurchaseFailed;
        }
        #endregion
    }
}
