/*
 * Sells six consumable diamond packs through Unity IAP and credits them to the player's saved
 * diamond balance. Start calls InitializePurchasing, which registers the six product IDs and
 * passes this object to UnityPurchasing.Initialize. The store later calls OnInitialized, which
 * keeps the controller and extension provider in static fields that the buy, restore and price
 * methods all rely on. The Buy methods go through BuyProductID to InitiatePurchase, and the store
 * answers with ProcessPurchase or OnPurchaseFailed. ProcessPurchase scales the pack size by any
 * special-offer count factor, adds the diamonds through DiamondAdd, and reports the purchase to
 * GameOfWhales.Instance.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

public class Purchaser : SingletonBehaviour<Purchaser>, IStoreListener
{
    /// <summary>
    /// These are static, so the store handles outlive any single instance of this singleton. They
    /// stay null until OnInitialized runs, and IsInitialized checks both of them.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;


    /// <summary>
    /// Store product identifiers. They are registered in InitializePurchasing and matched in
    /// ProcessPurchase with an ordinal comparison, so the store-side IDs must match exactly,
    /// including case. Changing a value here changes both what is registered and what gets
    /// credited.
    /// </summary>
    public static string productID90Diamonds = "90diamonds";
    public static string productID500Diamonds = "500diamonds";
    public static string productID1200Diamonds = "1200diamonds";
    public static string productID2500Diamonds = "2500diamonds";
    public static string productID6500Diamonds = "6500diamonds";
    public static string productID14000Diamonds = "14000diamonds";

    void Start()
    {
        // Skips initialization when a controller is already held, because the fields are static
        // and may have been set by an earlier instance.
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        // Returns early once OnInitialized has stored both handles.
        if (IsInitialized())
        {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());


        builder.AddProduct(productID90Diamonds, ProductType.Consumable);
        builder.AddProduct(productID500Diamonds, ProductType.Consumable);
        builder.AddProduct(productID1200Diamonds, ProductType.Consumable);
        builder.AddProduct(productID2500Diamonds, ProductType.Consumable);
        builder.AddProduct(productID6500Diamonds, ProductType.Consumable);
        builder.AddProduct(productID14000Diamonds, ProductType.Consumable);

        // Initialization is asynchronous, and its outcome arrives later through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }


    /// <summary>
    /// Returns true only after OnInitialized has stored both the controller and the extension
    /// provider.
    /// </summary>
    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    public void Buy90Diamonds()
    {
        BuyProductID(productID90Diamonds);
    }

    public void Buy500Diamonds()
    {
        BuyProductID(productID500Diamonds);
    }

    public void Buy1200Diamonds()
    {
        BuyProductID(productID1200Diamonds);
    }

    public void Buy2500Diamonds()
    {
        BuyProductID(productID2500Diamonds);
    }

    public void Buy6500Diamonds()
    {
        BuyProductID(productID6500Diamonds);
    }

    public void Buy14000Diamonds()
    {
        BuyProductID(productID14000Diamonds);
    }




    /// <summary>
    /// Shared by the six Buy methods. It only logs when the store is not ready, or when the ID is
    /// unknown or not available for purchase. Otherwise the result comes back later through
    /// ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }


    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP.
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoration is requested only on iPhone and macOS players, through the Apple extension.
        // Every other platform just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // The callback's value only reports how the restore request went. Any restored
            // transactions are delivered through ProcessPurchase, as the log text suggests.
            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            var fail = "RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform;
            Debug.Log(fail);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Once both fields are set, IsInitialized returns true and buying, restoring and price
        // lookups start working.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }



    /// <summary>
    /// countFactor stays 1 unless GameOfWhales reports a special offer with a count factor for this
    /// product ID. The pack size is multiplied by it and the (int) cast truncates. For example, the
    /// 500 pack with a factor of 1.5 credits 750, and the 90 pack with 1.25 credits 112.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        int diamondAmount = 0;
        float countFactor = 1f;
        var specialOffer = GameOfWhales.Instance.GetSpecialOffer(args.purchasedProduct.definition.id);
        if (specialOffer != null && specialOffer.HasCountFactor())
        {
            countFactor = specialOffer.countFactor;
        }

        // Each recognized pack credits its scaled amount and writes 0 to the encrypted ShowAd key.
        // An unrecognized ID credits nothing, but it still falls through to the reporting and the
        // Complete result below.
        if (String.Equals(args.purchasedProduct.definition.id, productID90Diamonds, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            diamondAmount = 90;
            diamondAmount = (int)(diamondAmount * countFactor);
            DiamondAdd(diamondAmount);
            EncryptedPlayerPrefs.SetInt("ShowAd", 0);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, productID500Diamonds, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            diamondAmount = 500;
            diamondAmount = (int)(diamondAmount * countFactor);
            DiamondAdd(diamondAmount);
            EncryptedPlayerPrefs.SetInt("ShowAd", 0);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, productID1200Diamonds, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            diamondAmount = 1200;
            diamondAmount = (int)(diamondAmount * countFactor);
            DiamondAdd(diamondAmount);
            EncryptedPlayerPrefs.SetInt("ShowAd", 0);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, productID2500Diamonds, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            diamondAmount = 2500;
            diamondAmount = (int)(diamondAmount * countFactor);
            DiamondAdd(diamondAmount);
            EncryptedPlayerPrefs.SetInt("ShowAd", 0);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, productID6500Diamonds, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            diamondAmount = 6500;
            diamondAmount = (int)(diamondAmount * countFactor);
            DiamondAdd(diamondAmount);
            EncryptedPlayerPrefs.SetInt("ShowAd", 0);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, productID14000Diamonds, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            diamondAmount = 14000;
            diamondAmount = (int)(diamondAmount * countFactor);
            DiamondAdd(diamondAmount);
            EncryptedPlayerPrefs.SetInt("ShowAd", 0);
        }

        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Reported for every product ID, recognized or not. The decimal localized price is cast to
        // float.
        GameOfWhales.Instance.InAppPurchased(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, args.purchasedProduct.transactionID, args.purchasedProduct.receipt);
        // Converting is reported only when no count factor applied. The exact float comparison
        // works because countFactor is either the literal 1f or the value taken from the offer.
        // For example, the 1200 pack produces {"diamond":1200, "1200diamonds":1}.
        if (countFactor == 1f) {
            GameOfWhales.Instance.Converting(new System.Collections.Generic.Dictionary<string, long>() { {"diamond", diamondAmount}, { args.purchasedProduct.definition.id, 1} }, "iap");
        }

        // Complete tells Unity IAP the purchase is finished, so the store does not deliver it
        // again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }




    /// <summary>
    /// Each price getter reads the store's localized price string. It needs OnInitialized to have
    /// run and the product to exist in the store's catalog.
    /// </summary>
    public string GetLocalPrice90Diamonds()
    {
        return m_StoreController.products.WithID(productID90Diamonds).metadata.localizedPriceString;
    }

    public string GetLocalPrice500Diamonds()
    {
        return m_StoreController.products.WithID(productID500Diamonds).metadata.localizedPriceString;
    }

    public string GetLocalPrice1200Diamonds()
    {
        return m_StoreController.products.WithID(productID1200Diamonds).metadata.localizedPriceString;
    }

    public string GetLocalPrice2500Diamonds()
    {
        return m_StoreController.products.WithID(productID2500Diamonds).metadata.localizedPriceString;
    }

    public string GetLocalPrice6500Diamonds()
    {
        return m_StoreController.products.WithID(productID6500Diamonds).metadata.localizedPriceString;
    }

    public string GetLocalPrice14000Diamonds()
    {
        return m_StoreController.products.WithID(productID14000Diamonds).metadata.localizedPriceString;
    }


    /// <summary>
    /// Reads DiamondCount (0 when unset), adds n and writes the total back. It then plays the buy
    /// sound and refreshes the text on the object tagged IAPPanel, so an active object with that
    /// tag carrying IAPPanelScript is expected at that point.
    /// </summary>
    public void DiamondAdd(int n)
    {
        int temp = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        temp += n;
        EncryptedPlayerPrefs.SetInt("DiamondCount", temp);

        SingletonBehaviour<SoundController>.instance.PlayDiamondBuy(0f);

        GameObject.FindGameObjectWithTag("IAPPanel").GetComponent<IAPPanelScript>().SetDiamondText();
    }




}
