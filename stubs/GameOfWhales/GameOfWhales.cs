// Stand-in for Game of Whales (an offers and push service, not rebuilt): the special offers are
// what its in-memory table holds, empty by default. A test adds an offer (OnSpecialOfferAppeared)
// or withdraws one (OnSpecialOfferedDisappeared) or delivers a push; an offer past its finishedAt
// time is no longer returned. Purchases, convertings and push reactions are recorded in lists.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameOfWhales
{
    public sealed class InAppPurchase
    {
        public string Sku, Currency, TransactionId, Receipt;
        public float Price;
    }

    public sealed class Conversion
    {
        public Dictionary<string, long> Resources;
        public string Place;
    }

    static GameOfWhales instance;
    static readonly Dictionary<string, SpecialOffer> offers = new Dictionary<string, SpecialOffer>();
    /// <summary>The store passed to Init (null before).</summary>
    public static string Store { get; private set; }
    public static bool PushNotificationsEnabled { get; private set; }
    public static readonly List<InAppPurchase> Purchases = new List<InAppPurchase>();
    public static readonly List<Conversion> Convertings = new List<Conversion>();
    public static readonly List<string> PushesReacted = new List<string>();

    public event Action<SpecialOffer> OnSpecialOfferAppeared;
    public event Action<SpecialOffer> OnSpecialOfferedDisappeared;
    public event Action<SpecialOffer, string, string, string> OnPushDelivered;

    static GameOfWhales()
    {
        EngineLoop.resetHooks.Add(() =>
        {
            instance = null;
            offers.Clear();
            Store = null;
            PushNotificationsEnabled = false;
            Purchases.Clear();
            Convertings.Clear();
            PushesReacted.Clear();
        });
    }

    public static GameOfWhales Instance => instance ?? (instance = new GameOfWhales());

    public static string GetCurrentStore()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer ? "AppleAppStore" : "GooglePlay";
    }

    public static void Init(string store)
    {
        Store = store;
        Debug.Log("GameOfWhales: init for " + store);
    }

    public void SetPushNotificationsEnable(bool enable) { PushNotificationsEnabled = enable; }

    /// <summary>The running offer for a product, or null (none, or finished).</summary>
    public SpecialOffer GetSpecialOffer(string productId)
    {
        return offers.TryGetValue(productId, out var offer) && offer.finishedAt > DateTime.UtcNow ? offer : null;
    }

    public void PushReacted(string campId) { PushesReacted.Add(campId); }

    public void InAppPurchased(string sku, float price, string currency, string transactionId, string receipt)
    {
        Purchases.Add(new InAppPurchase { Sku = sku, Price = price, Currency = currency, TransactionId = transactionId, Receipt = receipt });
        Debug.Log("GameOfWhales: purchase " + sku + " " + price + " " + currency);
    }

    public void Converting(IDictionary<string, long> resources, string place)
    {
        Convertings.Add(new Conversion { Resources = new Dictionary<string, long>(resources), Place = place });
    }

    // ---- test-facing: the service's side ----

    /// <summary>The service starts an offer for its product (replacing a running one).</summary>
    public static void AddOffer(SpecialOffer offer)
    {
        offers[offer.product] = offer;
        Instance.OnSpecialOfferAppeared?.Invoke(offer);
    }

    /// <summary>The same for the host's `call`: an offer for a product running for some hours from now.</summary>
    public static void AddOffer(string product, float priceFactor, float countFactor, float hours)
    {
        AddOffer(new SpecialOffer("offer-" + product, product, priceFactor, countFactor, DateTime.UtcNow.AddHours(hours)));
    }

    /// <summary>The service ends the offer running for a product before its time.</summary>
    public static void WithdrawOffer(string productId)
    {
        if (!offers.TryGetValue(productId, out var offer)) return;
        offers.Remove(productId);
        Instance.OnSpecialOfferedDisappeared?.Invoke(offer);
    }

    /// <summary>A push of a campaign reaches the device (only when pushes are enabled).</summary>
    public static void DeliverPush(SpecialOffer offer, string campId, string title, string message)
    {
        if (PushNotificationsEnabled) Instance.OnPushDelivered?.Invoke(offer, campId, title, message);
    }
}

public class SpecialOffer
{
    public readonly string id;
    public readonly string product;
    public readonly float priceFactor;
    public readonly float countFactor;
    /// <summary>End of the offer, in UTC.</summary>
    public readonly DateTime finishedAt;

    /// <param name="finishedAt">local or UTC; an unspecified kind is taken as UTC</param>
    public SpecialOffer(string id, string product, float priceFactor, float countFactor, DateTime finishedAt)
    {
        this.id = id;
        this.product = product;
        this.priceFactor = priceFactor;
        this.countFactor = countFactor;
        this.finishedAt = finishedAt.Kind == DateTimeKind.Local ? finishedAt.ToUniversalTime() : DateTime.SpecifyKind(finishedAt, DateTimeKind.Utc);
    }

    public bool HasPriceFactor() => priceFactor != 1f;
    public bool HasCountFactor() => countFactor != 1f;
}
