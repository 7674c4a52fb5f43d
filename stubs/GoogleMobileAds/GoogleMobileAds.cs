// Stand-in for Google Mobile Ads (AdMob, an ad network, not rebuilt). Ads load on a later frame.
// Banners are recorded with their on-screen state (a loaded banner shows unless hidden); a shown
// interstitial is counted and sends opening, then closed, on later frames; a shown rewarded video is
// counted and sends rewarded, then closed, on later frames, after which it must be loaded again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>The app id the SDK was initialized with (null before).</summary>
        public static string AppId { get; private set; }

        static MobileAds() { EngineLoop.resetHooks.Add(() => AppId = null); }

        public static void Initialize(string appId)
        {
            AppId = appId;
            Debug.Log("AdMob: initialized " + appId);
        }
    }

    public sealed class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public readonly int Width, Height;
        AdSize(int width, int height) { Width = width; Height = height; }
    }

    public enum AdPosition { Bottom }

    public sealed class AdRequest
    {
        public sealed class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public sealed class BannerView
    {
        /// <summary>Every banner created since the last reset.</summary>
        public static readonly List<BannerView> Created = new List<BannerView>();
        public readonly string AdUnitId;
        public readonly AdSize Size;
        public readonly AdPosition Position;
        public bool IsLoaded { get; private set; }
        bool hidden;

        static BannerView() { EngineLoop.resetHooks.Add(Created.Clear); }

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            AdUnitId = adUnitId;
            Size = size;
            Position = position;
            Created.Add(this);
        }

        /// <summary>On screen: loaded and not hidden.</summary>
        public bool IsVisible => IsLoaded && !hidden;

        public void LoadAd(AdRequest request) { EngineLoop.Later(() => IsLoaded = true); }
        public void Show() { hidden = false; }
        public void Hide() { hidden = true; }
    }

    public sealed class InterstitialAd
    {
        /// <summary>Interstitials shown since the last reset.</summary>
        public static int Shown { get; private set; }
        readonly string adUnitId;
        bool loaded;
        public event EventHandler<EventArgs> OnAdOpening, OnAdClosed;

        static InterstitialAd() { EngineLoop.resetHooks.Add(() => Shown = 0); }

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) { EngineLoop.Later(() => loaded = true); }
        public bool IsLoaded() => loaded;
        public void Destroy() { loaded = false; OnAdOpening = OnAdClosed = null; }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Shown++;
            Debug.Log("AdMob: interstitial shown (" + adUnitId + ")");
            EngineLoop.Later(() =>
            {
                EngineLoop.Later(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
                OnAdOpening?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public sealed class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;
        /// <summary>Rewarded videos shown since the last reset.</summary>
        public static int Shown { get; private set; }
        bool loaded;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        static RewardBasedVideoAd() { EngineLoop.resetHooks.Add(() => { instance = null; Shown = 0; }); }

        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());

        public void LoadAd(AdRequest request, string adUnitId) { EngineLoop.Later(() => loaded = true); }
        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Shown++;
            Debug.Log("AdMob: rewarded video shown");
            var reward = new Reward { Type = "Reward", Amount = 1 };
            EngineLoop.Later(() =>
            {
                EngineLoop.Later(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
                OnAdRewarded?.Invoke(this, reward);
            });
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }
}
