// Stand-in for the engine's in-app purchase service (UnityEngine.Purchasing): a billing that lists the configured products and always answers unpaid.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Imitates the engine's in-app purchasing with no app store behind it. Products get their
    /// prices from the game's catalog, and initialisation and purchases answer the listener at
    /// once, before the call returns, rather than later as the engine's service does. Every payment
    /// is declined unless PaymentsAccepted is set.
    /// </summary>
    public enum ProductType { Consumable }

    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public enum InitializationFailureReason { }

    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class ProductDefinition
    {
        public string id;
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string localizedPriceString;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool availableToPurchase;
    }

    public class ProductCollection
    {
        private readonly List<Product> all;

        internal ProductCollection(List<Product> products)
        {
            all = products;
        }

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public void AddProduct(string id, ProductType type)
        {
            if (!ids.Contains(id))
            {
                ids.Add(id);
            }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Whether the billing takes payments. Default false: every purchase is declined. ONLY code among the tests may
        /// set it; nothing in src/, stubs/ or example/ may.
        /// </summary>
        public static bool PaymentsAccepted;

        /// <summary>
        /// The store's price (in dollars) of each product it sells; a product not listed is unavailable. From the start, the
        /// game's real-money products: the items of its catalog (Data/Catalog/Catalog.json) priced in RM, in cents.
        /// </summary>
        public static Dictionary<string, decimal> Prices = CatalogPrices();

        private static Dictionary<string, decimal> CatalogPrices()
        {
            var prices = new Dictionary<string, decimal>();
            foreach (JToken item in JArray.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "Data", "Catalog", "Catalog.json"))))
            {
                JToken cents = item["VirtualCurrencyPrices"]?["RM"];
                if (cents != null)
                {
                    prices[(string)item["ItemId"]] = (decimal)cents / 100;
                }
            }
            return prices;
        }

        /// <summary>Purchases processed as pending and not yet confirmed; they are delivered again at the next initialisation.</summary>
        private static readonly List<string> unconfirmed = new List<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (string id in builder.ids)
            {
                decimal price;
                bool sold = Prices.TryGetValue(id, out price);
                // The price string is always dollars with two decimals, not the store's localized
                // text.
                products.Add(new Product
                {
                    definition = new ProductDefinition { id = id },
                    metadata = new ProductMetadata { localizedPrice = price, localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture) },
                    availableToPurchase = sold
                });
            }
            var controller = new Controller(listener, new ProductCollection(products));
            // Initialisation never fails here, so OnInitializeFailed is never called.
            listener.OnInitialized(controller, controller);
            foreach (string id in unconfirmed.ToArray())
            {
                Product product = controller.products.WithID(id);
                if (product != null)
                {
                    unconfirmed.Remove(id);
                    controller.Process(product);
                }
            }
        }

        private class Controller : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public ProductCollection products { get; }

            public Controller(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(Product product)
            {
                if (!product.availableToPurchase)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                }
                else if (!PaymentsAccepted)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    Process(product);
                }
            }

            // Pending from the purchase on, so a confirmation made while the listener handles it counts.
            internal void Process(Product product)
            {
                unconfirmed.Add(product.definition.id);
                if (listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }) == PurchaseProcessingResult.Complete)
                {
                    unconfirmed.Remove(product.definition.id);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                unconfirmed.Remove(product.definition.id);
            }
        }
    }
}
