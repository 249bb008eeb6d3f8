// Stand-in for the Unity IAP package (UnityEngine.Purchasing): a billing stand-in that
// initializes at once with the products the game adds (or never, while a test's own call has set
// StandInStore.Unreachable); a purchase is answered at the next frame, as a store answers later:
// unpaid (OnPurchaseFailed with PaymentDeclined) unless a test's own call has set
// StandInStore.PayNextPurchase, in which case it is paid with a receipt made here.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return s_instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// Adding an id twice keeps the first definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Product id must not be empty", "id");
            }
            foreach (ProductDefinition existing in m_products)
            {
                if (existing.id == id)
                {
                    return this;
                }
            }
            // The ProductType passed in is not kept, because ProductDefinition here has no type,
            // unlike Unity IAP's, which records it.
            m_products.Add(new ProductDefinition(id));
            return this;
        }

        internal List<ProductDefinition> Products
        {
            get
            {
                return m_products;
            }
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    /// <summary>
    /// Only the three localized strings are held; Unity IAP's metadata also carries the price as a
    /// decimal (localizedPrice) and the ISO currency code.
    /// </summary>
    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
        }

        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
    }

    /// <summary>
    /// Unlike Unity IAP's Product, this one has no hasReceipt or transactionID, so only a null test
    /// on receipt tells whether it was paid.
    /// </summary>
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
    }

    /// <summary>
    /// Only lookups by id are offered; Unity IAP's collection also lists every product through all
    /// and finds products by store-specific id.
    /// </summary>
    public class ProductCollection
    {
        private readonly Dictionary<string, Product> m_byId = new Dictionary<string, Product>(StringComparer.Ordinal);

        internal ProductCollection(IEnumerable<Product> products)
        {
            foreach (Product product in products)
            {
                m_byId[product.definition.id] = product;
            }
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public Product WithID(string id)
        {
            Product product;
            if (id != null && m_byId.TryGetValue(id, out product))
            {
                return product;
            }
            return null;
        }

        internal bool Contains(Product product)
        {
            return product != null && WithID(product.definition.id) == product;
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers at once: OnInitialized with a controller holding the products added (each
        /// available, titled by its id, priced "$0.99"), or OnInitializeFailed(NoProductsAvailable)
        /// when none was added, as the real store does.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            if (StandInStore.Unreachable)
            {
                return;
            }
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.Products)
            {
                ProductMetadata metadata = new ProductMetadata(
                    StandInStore.PriceString, definition.id, definition.id);
                products.Add(new Product(definition, metadata));
            }
            StandInStoreController controller = new StandInStoreController(listener, new ProductCollection(products));
            // The listener is called before Initialize returns, so the game's code after the call
            // already finds the store set up; Unity IAP calls back later, once the store has
            // answered.
            listener.OnInitialized(controller, new StandInExtensionProvider());
        }
    }

    /// <summary>
    /// Stand-in-only switches; only tests set them.
    /// </summary>
    public static class StandInStore
    {
        internal const string PriceString = "$0.99";

        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, string> s_paidReceipts = new Dictionary<string, string>(StringComparer.Ordinal);
        private static bool s_payNextPurchase;

        /// <summary>
        /// When true, the store cannot be reached: an initialization gets no answer.
        /// </summary>
        public static bool Unreachable { get; set; }

        /// <summary>
        /// When true, the next purchase is paid (ProcessPurchase with a receipt made here) instead
        /// of declined; the switch goes back to false once that purchase is made.
        /// </summary>
        public static bool PayNextPurchase
        {
            get
            {
                lock (s_lock)
                {
                    return s_payNextPurchase;
                }
            }
            set
            {
                lock (s_lock)
                {
                    s_payNextPurchase = value;
                }
            }
        }

        internal static bool TakePayNextPurchase()
        {
            lock (s_lock)
            {
                bool pay = s_payNextPurchase;
                s_payNextPurchase = false;
                return pay;
            }
        }

        internal static string MakeReceipt(string productId)
        {
            string transactionId = "standin." + Guid.NewGuid().ToString("N");
            string receipt = string.Format(CultureInfo.InvariantCulture,
                "{{\"Store\":\"StandInStore\",\"TransactionID\":\"{0}\",\"ProductID\":\"{1}\",\"Payload\":\"paid by the stand-in\"}}",
                transactionId, productId);
            lock (s_lock)
            {
                s_paidReceipts[receipt] = productId;
            }
            return receipt;
        }

        /// <summary>
        /// The product id of a receipt this stand-in paid, or null.
        /// </summary>
        internal static string PaidProductId(string receipt)
        {
            if (receipt == null)
            {
                return null;
            }
            lock (s_lock)
            {
                string productId;
                if (s_paidReceipts.TryGetValue(receipt, out productId))
                {
                    return productId;
                }
                return null;
            }
        }
    }

    internal class StandInStoreController : IStoreController
    {
        private readonly IStoreListener m_listener;
        private readonly ProductCollection m_products;

        public StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            m_listener = listener;
            m_products = products;
        }

        public ProductCollection products
        {
            get
            {
                return m_products;
            }
        }

        public void InitiatePurchase(Product product)
        {
            if (!m_products.Contains(product) || !product.availableToPurchase)
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            bool pay = StandInStore.TakePayNextPurchase();
            Action<float> answer = null;
            answer = deltaTime =>
            {
                EngineLoop.Ticked -= answer;
                if (!pay)
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = StandInStore.MakeReceipt(product.definition.id);
                // The value ProcessPurchase returns is ignored; in Unity IAP it decides whether
                // the transaction is finished or stays pending.
                m_listener.ProcessPurchase(new PurchaseEventArgs(product));
            };
            EngineLoop.Ticked += answer;
        }
    }

    internal class StandInExtensionProvider : IExtensionProvider
    {
        private readonly StandInAppleExtensions m_apple = new StandInAppleExtensions();

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (m_apple is T)
            {
                return (T)(IStoreExtension)m_apple;
            }
            return default(T);
        }
    }

    internal class StandInAppleExtensions : IAppleExtensions
    {
        /// <summary>
        /// Nothing to restore: answers false at once.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
