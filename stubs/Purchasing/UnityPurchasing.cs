// Stand-in for Unity IAP (UnityEngine.Purchasing; a billing service, not rebuilt). Initialization
// succeeds on a later frame with the products the builder lists. Every purchase fails as unpaid
// (OnPurchaseFailed, PaymentDeclined) on a later frame unless a test's own call has set
// UnityPurchasing.StorePays; a paid purchase is handed to ProcessPurchase on a later frame and stays
// unfinished (handed over again at the next initialization) until ProcessPurchase returns Complete.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined, ExistingPurchasePending }
    public enum InitializationFailureReason { NoProductsAvailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public sealed class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule module = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => module;
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public sealed class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public sealed class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public string localizedPriceString { get; internal set; }
    }

    public sealed class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public sealed class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Set only by a test: the store takes the payment. Default false: purchases fail unpaid.</summary>
        public static bool StorePays;
        internal static readonly Dictionary<string, KeyValuePair<decimal, string>> Prices = new Dictionary<string, KeyValuePair<decimal, string>>();
        /// <summary>Paid purchases handed to ProcessPurchase, in order: product id and transaction id.</summary>
        public static readonly List<KeyValuePair<string, string>> Delivered = new List<KeyValuePair<string, string>>();
        /// <summary>Failed purchases: product id and reason.</summary>
        public static readonly List<KeyValuePair<string, PurchaseFailureReason>> Failed = new List<KeyValuePair<string, PurchaseFailureReason>>();
        internal static readonly List<(Product product, string transaction, string receipt)> unfinished = new List<(Product, string, string)>();
        internal static int transactions;

        static UnityPurchasing()
        {
            EngineLoop.resetHooks.Add(() =>
            {
                StorePays = false;
                Prices.Clear();
                Delivered.Clear();
                Failed.Clear();
                unfinished.Clear();
                transactions = 0;
            });
        }

        /// <summary>The store's price of a product, for initializations from now on; a product not set costs 0.99 USD.</summary>
        public static void SetPrice(string productId, decimal price, string isoCurrencyCode)
        {
            Prices[productId] = new KeyValuePair<decimal, string>(price, isoCurrencyCode);
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.products);
            EngineLoop.Later(() =>
            {
                if (store.products.all.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                listener.OnInitialized(store, store);
                foreach (var purchase in unfinished.ToList()) store.Deliver(purchase);
            });
        }
    }

    sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        bool purchasing;
        public ProductCollection products { get; } = new ProductCollection();

        internal Store(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            foreach (var d in definitions)
            {
                var price = UnityPurchasing.Prices.TryGetValue(d.id, out var p) ? p : new KeyValuePair<decimal, string>(0.99m, "USD");
                string amount = price.Key.ToString("0.00", CultureInfo.InvariantCulture);
                // Every listed product is offered for sale here; Unity IAP marks products the
                // store does not know as not available to purchase.
                products.all.Add(new Product
                {
                    definition = d,
                    availableToPurchase = true,
                    metadata = new ProductMetadata
                    {
                        localizedPrice = price.Key,
                        isoCurrencyCode = price.Value,
                        localizedPriceString = price.Value == "USD" ? "$" + amount : amount + " " + price.Value,
                    },
                });
            }
        }

        public void InitiatePurchase(Product product)
        {
            PurchaseFailureReason? failure = product == null || !product.availableToPurchase ? PurchaseFailureReason.ProductUnavailable
                : purchasing ? PurchaseFailureReason.ExistingPurchasePending
                : UnityPurchasing.StorePays ? (PurchaseFailureReason?)null : PurchaseFailureReason.PaymentDeclined;
            if (failure != PurchaseFailureReason.ExistingPurchasePending) purchasing = true;
            EngineLoop.Later(() =>
            {
                if (failure != PurchaseFailureReason.ExistingPurchasePending) purchasing = false;
                if (failure != null)
                {
                    UnityPurchasing.Failed.Add(new KeyValuePair<string, PurchaseFailureReason>(product?.definition.id, failure.Value));
                    listener.OnPurchaseFailed(product, failure.Value);
                    return;
                }
                string transaction = "GPA.0000-" + (++UnityPurchasing.transactions).ToString("D4");
                var purchase = (product, transaction, "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + transaction + "\",\"Payload\":\"\"}");
                UnityPurchasing.Delivered.Add(new KeyValuePair<string, string>(product.definition.id, transaction));
                UnityPurchasing.unfinished.Add(purchase);
                Deliver(purchase);
            });
        }

        /// <summary>Hands a paid purchase to the game; it stays unfinished unless the game answers Complete.</summary>
        internal void Deliver((Product product, string transaction, string receipt) purchase)
        {
            var product = products.WithID(purchase.product.definition.id) ?? purchase.product;
            product.transactionID = purchase.transaction;
            product.receipt = purchase.receipt;
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                UnityPurchasing.unfinished.Remove(purchase);
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default;

        public void RestoreTransactions(Action<bool> callback)
        {
            // Always reports success on the next frame and hands nothing over; the Apple store
            // reports its own result and passes restored purchases to ProcessPurchase.
            EngineLoop.Later(() => callback(true));
        }
    }
}
