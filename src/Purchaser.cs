using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Real-money purchases through the store's billing. Products are added, then the store is
/// initialised; a bought product stays pending until ConfirmPendingPurchase, after the game has
/// granted it.
/// </summary>
public class Purchaser : Singleton<Purchaser>, IStoreListener
{
    public static IStoreController storeController;
    private static IExtensionProvider storeExtensions;

    /// <summary>
    /// The product id of a purchase the store accepted.
    /// </summary>
    public static event Action<string> onPurchaserCallback;
    /// <summary>
    /// Why a purchase failed.
    /// </summary>
    public static event Action<string> onPurchaserFailCallback;

    /// <summary>
    /// Set while the item being bought is a promoted one.
    /// </summary>
    public bool promotionItem;

    private ConfigurationBuilder builder;
    private Action<bool> onInitialized;
    private Product pendingProduct;

    protected Purchaser() { }

    /// <summary>
    /// True before the first initialisation and after products were added since the last one.
    /// </summary>
    public bool NeedReinitialize { get; private set; } = true;

    public bool IsInitialized()
    {
        return storeController != null && storeExtensions != null;
    }

    private ConfigurationBuilder Builder
    {
        get
        {
            if (builder == null)
            {
                builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            }
            return builder;
        }
    }

    public void addProduct(string productId, ProductType type)
    {
        Builder.AddProduct(productId, type);
        NeedReinitialize = true;
    }

    public void InitPurchaser(Action<bool> callback)
    {
        onInitialized = callback;
        NeedReinitialize = false;
        UnityPurchasing.Initialize(this, Builder);
    }

    public void BuyRealMoneyItem(string productId)
    {
        Product product = IsInitialized() ? storeController.products.WithID(productId) : null;
        if (product == null || !product.availableToPurchase)
        {
            Debug.LogError("Cannot buy product " + productId + ": the store is not ready or does not sell it");
            RaiseFail(PurchaseFailureReason.ProductUnavailable.ToString());
            return;
        }
        storeController.InitiatePurchase(product);
    }

    public void ConfirmPendingPurchase()
    {
        if (pendingProduct != null && storeController != null)
        {
            storeController.ConfirmPendingPurchase(pendingProduct);
            pendingProduct = null;
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensions = extensions;
        if (onInitialized != null)
        {
            onInitialized(true);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("The store failed to initialise: " + error);
        NeedReinitialize = true;
        if (onInitialized != null)
        {
            onInitialized(false);
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        pendingProduct = args.purchasedProduct;
        AnalyticsManager.storePurchaseEvent(pendingProduct.definition.id, "RM", 0);
        if (onPurchaserCallback != null)
        {
            onPurchaserCallback(pendingProduct.definition.id);
        }
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("Purchase of {0} failed: {1}", product == null ? "?" : product.definition.id, failureReason));
        RaiseFail(failureReason.ToString());
    }

    private static void RaiseFail(string reason)
    {
        if (onPurchaserFailCallback != null)
        {
            onPurchaserFailCallback(reason);
        }
    }
}
