// Stand-in for Unity IAP's store API, 1.x shape (UnityEngine.Purchasing: UnityPurchasing, ConfigurationBuilder,
// StandardPurchasingModule, IStoreListener, IStoreController, IExtensionProvider, ProductCollection, PurchaseEventArgs):
// the store initialises with the products configured; a purchase is declined (PaymentDeclined) unless StandInStore.Paid
// is set, in which case ProcessPurchase receives the product with a new transaction id; a non-consumable already
// bought is refused as a duplicate transaction. Callbacks are synchronous.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    // The stand-in's own switch (not Unity's): whether the store's purchases are paid. Only tests set it.
    public static class StandInStore
    {
        public static bool Paid { get; set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    // Store-specific extensions; none exist in the stand-in.
    public interface IExtensionProvider
    {
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(Product[] products)
        {
            _products = products;
        }

        public Product[] all
        {
            get { return (Product[])_products.Clone(); }
        }

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            _definitions.RemoveAll(definition => definition.id == id);
            _definitions.Add(new ProductDefinition(id, type));
            return this;
        }

        internal IEnumerable<ProductDefinition> Definitions
        {
            get { return _definitions; }
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            var products = builder.Definitions.Select(definition => new Product(definition)).ToArray();
            if (products.Length == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
        }

        private sealed class ExtensionProvider : IExtensionProvider
        {
        }

        private sealed class StoreController : IStoreController
        {
            private readonly IStoreListener _listener;
            private readonly HashSet<string> _owned = new HashSet<string>();

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    Debug.LogError("Unity IAP: unable to purchase unknown product with id: " + productId);
                    return;
                }
                InitiatePurchase(product);
            }

            public void InitiatePurchase(Product product)
            {
                if (product == null || products.WithID(product.definition.id) != product)
                {
                    Debug.LogError("Unity IAP: unable to purchase a product that is not in the store: " + product?.definition.id);
                    return;
                }
                if (!StandInStore.Paid)
                {
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                // Ownership lives in this controller only, so after a second
                // UnityPurchasing.Initialize nothing is owned. In Unity IAP, a bought
                // non-consumable stays owned by the store account and is restored.
                if (product.definition.type == ProductType.NonConsumable && !_owned.Add(product.definition.id))
                {
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                // The returned result is ignored, so Pending acts like Complete in this stub. In
                // Unity IAP, a Pending purchase stays open until ConfirmPendingPurchase is called
                // and is delivered to ProcessPurchase again after the next initialisation.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
