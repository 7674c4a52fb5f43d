// Stand-in for ironSource (an ad network, not rebuilt). Interstitials load on a later frame; a shown
// one is counted and sends opened, then closed, on later frames. A rewarded video becomes available a
// frame after init; a shown one sends opened/started, ended, rewarded and closed on later frames and
// is available again afterwards. Offerwall credits come from an in-memory account that tests fill.
// Tests may make the next video fail to show, close before its reward, or end without a reward.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSource
{
    static IronSource agent;
    bool interstitialLoading, interstitialReady, videoAvailable;

    // ---- test-facing: the offerwall account, switches for the next video, what was shown ----

    /// <summary>Credits the user has earned in the offerwall over all time.</summary>
    public static int OfferwallTotalCredits { get; private set; }
    static int unreportedCredits;
    /// <summary>The next show of a rewarded video fails (show-failed event, nothing else).</summary>
    public static bool NextVideoFailsToShow;
    /// <summary>The next rewarded video sends closed before rewarded.</summary>
    public static bool NextVideoClosesBeforeReward;
    /// <summary>The next rewarded video is closed early: no rewarded event.</summary>
    public static bool NextVideoSkipsReward;
    public static int InterstitialsShown { get; private set; }
    public static int RewardedVideosShown { get; private set; }
    public static int OfferwallsShown { get; private set; }

    static IronSource()
    {
        EngineLoop.resetHooks.Add(() =>
        {
            agent = null;
            OfferwallTotalCredits = unreportedCredits = 0;
            NextVideoFailsToShow = NextVideoClosesBeforeReward = NextVideoSkipsReward = false;
            InterstitialsShown = RewardedVideosShown = OfferwallsShown = 0;
        });
    }

    /// <summary>The user completes offers worth this many credits.</summary>
    public static void AddOfferwallCredits(int credits)
    {
        OfferwallTotalCredits += credits;
        unreportedCredits += credits;
    }

    public static IronSource Agent => agent ?? (agent = new IronSource());

    // ---- SDK calls ----

    public void init(string key)
    {
        Debug.Log("ironSource: init " + key);
        EngineLoop.Later(() => SetVideoAvailable(true));
    }

    public void shouldTrackNetworkState(bool track) { }

    public void validateIntegration() { Debug.Log("ironSource: integration valid"); }

    public void onApplicationPause(bool isPaused) { }

    public void getOfferwallCredits()
    {
        EngineLoop.Later(ReportCredits);
    }

    public void showOfferwall()
    {
        OfferwallsShown++;
        Debug.Log("ironSource: offerwall shown");
        Frames(IronSourceEvents.OfferwallOpened,
               () => { if (unreportedCredits > 0) ReportCredits(); },
               IronSourceEvents.OfferwallClosed);
    }

    public void loadInterstitial()
    {
        if (interstitialReady || interstitialLoading) return;
        interstitialLoading = true;
        EngineLoop.Later(() => { interstitialLoading = false; interstitialReady = true; });
    }

    public bool isInterstitialReady() => interstitialReady;

    public void showInterstitial()
    {
        if (!interstitialReady)
        {
            var error = new IronSourceError(509, "Show Fail - No ads to show");
            EngineLoop.Later(() => IronSourceEvents.InterstitialShowFailed(error));
            return;
        }
        interstitialReady = false;
        InterstitialsShown++;
        Debug.Log("ironSource: interstitial shown");
        Frames(IronSourceEvents.InterstitialOpened, IronSourceEvents.InterstitialClosed);
    }

    public void showRewardedVideo()
    {
        if (!videoAvailable || NextVideoFailsToShow)
        {
            NextVideoFailsToShow = false;
            var error = new IronSourceError(509, "Show Fail - No ads to show");
            EngineLoop.Later(() => IronSourceEvents.VideoShowFailed(error));
            return;
        }
        videoAvailable = false;
        bool closeFirst = NextVideoClosesBeforeReward, skip = NextVideoSkipsReward;
        NextVideoClosesBeforeReward = NextVideoSkipsReward = false;
        RewardedVideosShown++;
        Debug.Log("ironSource: rewarded video shown");
        var placement = new IronSourcePlacement("DefaultRewardedVideo", "Virtual Item", 1);
        Action opened = () => { IronSourceEvents.VideoAvailabilityChanged(false); IronSourceEvents.VideoOpened(); };
        Action ended = IronSourceEvents.VideoEnded, closed = IronSourceEvents.VideoClosed;
        Action rewarded = () => IronSourceEvents.VideoRewarded(placement);
        Action reloaded = () => SetVideoAvailable(true);
        if (skip) Frames(opened, ended, closed, reloaded);
        else if (closeFirst) Frames(opened, ended, closed, rewarded, reloaded);
        else Frames(opened, ended, rewarded, closed, reloaded);
    }

    // ---- the service's side ----

    void SetVideoAvailable(bool available)
    {
        if (videoAvailable == available) return;
        videoAvailable = available;
        IronSourceEvents.VideoAvailabilityChanged(available);
    }

    static void ReportCredits()
    {
        var credits = new Dictionary<string, object> { { "credits", unreportedCredits }, { "totalCredits", OfferwallTotalCredits } };
        unreportedCredits = 0;
        IronSourceEvents.OfferwallCredited(credits);
    }

    /// <summary>Runs each step on its own later frame, in order; a step that throws does not stop the rest.</summary>
    static void Frames(params Action[] steps)
    {
        if (steps.Length == 0) return;
        EngineLoop.Later(() =>
        {
            Frames(steps[1..]);
            steps[0]();
        });
    }
}

/// <summary>The events the SDK raises; the game subscribes to them.</summary>
public static class IronSourceEvents
{
    static IronSourceEvents()
    {
        EngineLoop.resetHooks.Add(() =>
        {
            onOfferwallOpenedEvent = onOfferwallClosedEvent = onInterstitialAdOpenedEvent = onInterstitialAdClosedEvent = null;
            onRewardedVideoAdOpenedEvent = onRewardedVideoAdClosedEvent = onRewardedVideoAdStartedEvent = onRewardedVideoAdEndedEvent = null;
            onInterstitialAdShowFailedEvent = onRewardedVideoAdShowFailedEvent = null;
            onOfferwallAdCreditedEvent = null;
            onRewardedVideoAvailabilityChangedEvent = null;
            onRewardedVideoAdRewardedEvent = null;
        });
    }

    public static event Action onOfferwallOpenedEvent, onOfferwallClosedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action onInterstitialAdOpenedEvent, onInterstitialAdClosedEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent, onRewardedVideoAdShowFailedEvent;
    public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent;
    public static event Action onRewardedVideoAdStartedEvent, onRewardedVideoAdEndedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;

    internal static void OfferwallOpened() => onOfferwallOpenedEvent?.Invoke();
    internal static void OfferwallClosed() => onOfferwallClosedEvent?.Invoke();
    internal static void OfferwallCredited(Dictionary<string, object> credits) => onOfferwallAdCreditedEvent?.Invoke(credits);
    internal static void InterstitialOpened() => onInterstitialAdOpenedEvent?.Invoke();
    internal static void InterstitialClosed() => onInterstitialAdClosedEvent?.Invoke();
    internal static void InterstitialShowFailed(IronSourceError error) => onInterstitialAdShowFailedEvent?.Invoke(error);
    internal static void VideoOpened() { onRewardedVideoAdOpenedEvent?.Invoke(); onRewardedVideoAdStartedEvent?.Invoke(); }
    internal static void VideoEnded() => onRewardedVideoAdEndedEvent?.Invoke();
    internal static void VideoRewarded(IronSourcePlacement placement) => onRewardedVideoAdRewardedEvent?.Invoke(placement);
    internal static void VideoClosed() => onRewardedVideoAdClosedEvent?.Invoke();
    internal static void VideoShowFailed(IronSourceError error) => onRewardedVideoAdShowFailedEvent?.Invoke(error);
    internal static void VideoAvailabilityChanged(bool available) => onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
}

/// <summary>The placement a rewarded video was shown for, with its reward.</summary>
public class IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
{
    public override string ToString() => placementName + ": " + rewardAmount + " " + rewardName;
}

public class IronSourceError(int code, string description)
{
    public override string ToString() => code + ": " + description;
}
