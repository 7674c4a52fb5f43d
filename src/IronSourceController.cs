/*
 * Wraps the IronSource ad SDK: Start initializes it and subscribes handlers for offerwall,
 * interstitial and rewarded video events. The public methods decide when ads show and what happens
 * when they close. Interstitials are throttled by a time interval for single games or a level
 * count for the campaign, both read from FirebaseController, and fall back to AdmobController when
 * IronSource has none ready. For rewarded videos, ShowRewardedVideo stores the requested
 * RewardedResult. The closed and rewarded callbacks share isRewardedVideoWatched and
 * isVideoClosed, so RewardUser runs once whichever arrives last. Ad views pause the game through
 * Time.timeScale and mute background music, and closing restores both.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class IronSourceController : SingletonBehaviour<IronSourceController>
{
    /// <summary>
    /// Set by ShowRewardedVideo and read when the video closes or rewards, to choose what
    /// RewardUser grants or whether _NotRewarded runs.
    /// </summary>
    public RewardedResult rewardedResult;
    private bool isRestarting;
    private bool isStartSingleGame;

    /// <summary>
    /// Mirrors the SDK's availability callback; ShowRewardedVideo uses it to choose between
    /// IronSource and Admob.
    /// </summary>
    private bool isRewardedVideoAvailable;
    /// <summary>
    /// Together with isVideoClosed, this lets the reward be paid exactly once in either callback
    /// order; ShowRewardedVideo resets both before each video.
    /// </summary>
    private bool isRewardedVideoWatched;
    private bool isVideoClosed;


    #region Getters

    public bool IsRestarting
    {
        get { return isRestarting; }
    }

    public bool IsRewardedVideoAvailable
    {
        get { return isRewardedVideoAvailable; }
    }


    #endregion

    /// <summary>
    /// Runs as a coroutine: handlers are subscribed at once, while the first interstitial load
    /// waits 5 seconds and happens only when the ShowAd preference is 1.
    /// </summary>
    private IEnumerator Start()
    {
        IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY");

        IronSource.Agent.shouldTrackNetworkState(true);


        IronSource.Agent.validateIntegration();


        IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
        IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
        IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;

        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;

        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

        // Starting the single-game clock here means the first single-game interstitial can show
        // only after the configured interval has passed since launch.
        interstitialSingleLastShowTime = Time.time;

        yield return new WaitForSeconds(5);
        if (EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            LoadInterstitial();
        }


        CheckOfferWallCredits();

        DontDestroyOnLoad(gameObject);
    }

    private void OnApplicationPause(bool isPaused)
    {
        // Besides forwarding the pause state to the SDK, each resume asks for offerwall credits,
        // so credits earned outside the app arrive through OfferwallAdCreditedEvent.
        IronSource.Agent.onApplicationPause(isPaused);
        if (!isPaused)
        {
            CheckOfferWallCredits();
        }
    }

    #region OfferWall

    void OfferwallOpenedEvent()
    {
        // The game is paused only when a GameManager instance exists; the close handler sets
        // timeScale back to 1 in every case.
        if (SingletonBehaviour<GameManager>.instance)
        {
            Time.timeScale = 0f;
        }
    }

    void OfferwallClosedEvent()
    {
        Time.timeScale = 1f;
        CheckOfferWallCredits();
    }

    void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
        // The SDK reports a cumulative totalCredits, so only the part above the stored realized
        // count is paid. Example: totalCredits 150 with 100 realized gives a delta of 50 diamonds
        // and stores 150; a repeat event with 150 then pays nothing.
        ObscuredInt realizedCredits = ObscuredPrefs.GetInt("realized_offerwal_credits", 0);
        // The object value is turned into a string for int.Parse, which throws if it is not an
        // integer.
        ObscuredInt totalCredits = int.Parse(dict["totalCredits"] + string.Empty);
        ObscuredInt deltaCredits = totalCredits - realizedCredits;

        Debug.Log("I got OfferwallAdCreditedEvent, current credits = " + dict["credits"] + "  totalCredits = " + dict["totalCredits"] + "  realized = " + realizedCredits);

        if (deltaCredits > 0)
        {
            // The realized count is saved only in a branch that actually adds diamonds; if none of
            // the three screens exists, the delta stays unpaid and a later credits event pays it.
            if (SingletonBehaviour<GameManager>.instance)
            {
                SingletonBehaviour<GameManager>.instance.DiamondAdd(deltaCredits);
                ObscuredPrefs.SetInt("realized_offerwal_credits", realizedCredits + deltaCredits);
            }
            else if (SingletonBehaviour<UIShop>.instance)
            {
                SingletonBehaviour<UIShop>.instance.DiamondAdd(deltaCredits);
                ObscuredPrefs.SetInt("realized_offerwal_credits", realizedCredits + deltaCredits);
            }
            else if (SingletonBehaviour<UIMainMenu>.instance)
            {
                SingletonBehaviour<UIMainMenu>.instance.DiamondAdd(deltaCredits);
                ObscuredPrefs.SetInt("realized_offerwal_credits", realizedCredits + deltaCredits);
            }
        }
    }

    public void CheckOfferWallCredits()
    {
        IronSource.Agent.getOfferwallCredits();
    }

    public void ShowOfferWall()
    {
        IronSource.Agent.showOfferwall();
    }

    #endregion

    #region Inter

    void InterstitialAdShowFailedEvent(IronSourceError error)
    {
    }

    void InterstitialAdOpenedEvent()
    {
        // Music is muted only if the player has it on, matching the MusicOn check that turns it
        // back on when the interstitial closes.
        int musicOn = EncryptedPlayerPrefs.GetInt("MusicOn", 1);
        if (musicOn == 1)
        {
            SingletonBehaviour<BGMusicController>.instance.VolumeOff();
        }
        Time.timeScale = 0f;
    }

    //Invoked when the interstitial ad closed and the user goes back to the application screen.
    void InterstitialAdClosedEvent()
    {
        Time.timeScale = 1f;
        int musicOn = EncryptedPlayerPrefs.GetInt("MusicOn", 1);
        if (musicOn == 1)
        {
            SingletonBehaviour<BGMusicController>.instance.VolumeOn();
        }
        // For a single-game start, the scene loads here after the ad closes: Tutorial until
        // TutorialFinished is set, otherwise SingleMain.
        if (isStartSingleGame)
        {
            if (EncryptedPlayerPrefs.GetInt("TutorialFinished", 0) == 0)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("Tutorial");
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("SingleMain");
            }
        }

        // Counts interstitials closed this session; from the second one on the popup coroutine
        // starts, and the DontLikeAdsPopupShowed flag limits the popup to a single showing.
        interstitialCnt++;
        if (interstitialCnt > 1)
        {
            StartCoroutine(_ShowDontLikeAdsPopup());
        }
    }

    public void LoadInterstitial()
    {
        IronSource.Agent.loadInterstitial();
    }

    /// <summary>
    /// Throttle state: the closed-interstitial count, campaign levels since the last campaign
    /// interstitial, and the Time.time of the last single-game interstitial.
    /// </summary>
    private int interstitialCnt;
    private int interstitialCampaignLevelCount;
    private float interstitialSingleLastShowTime;

    /// <summary>
    /// Returns true only when an ad was shown. Example: with an interval of 60 and the last show at
    /// 10 s, a call at 65 s is refused (55 &lt; 60) and a call at 70 s may show. The flags are
    /// stored first so the close handler can act on them.
    /// </summary>
    public bool ShowInterstitial(bool isRestart, bool isStartSingle)
    {
        isRestarting = isRestart;
        isStartSingleGame = isStartSingle;

        if (Time.time - interstitialSingleLastShowTime >= SingletonBehaviour<FirebaseController>.instance.GetInterstitialSingleTimeInterval())
        {
            if (IronSource.Agent.isInterstitialReady())
            {
                IronSource.Agent.showInterstitial();
                // Loading right after showing readies the next interstitial; every refused call
                // also requests a load.
                LoadInterstitial();
                interstitialSingleLastShowTime = Time.time;
                return true;
            }
            else if (!isRestarting && !isStartSingleGame && SingletonBehaviour<AdmobController>.instance.IsInterstitialReady())
            {
                // Admob serves only when neither a restart nor a single-game start was requested;
                // the time gate resets for either network.
                SingletonBehaviour<AdmobController>.instance.InterstitialShow();
                interstitialSingleLastShowTime = Time.time;
                return true;
            }
        }

        LoadInterstitial();
        return false;
    }

    public bool ShowInterstitialCampaign(bool isRestart, bool isStartSingle)
    {
        // Every call counts. Example: with a configured count of 3, calls one and two return false
        // and call three shows if an ad is ready; the counter resets only on a show, so if none
        // was ready call four tries again.
        interstitialCampaignLevelCount++;

        isRestarting = isRestart;
        isStartSingleGame = isStartSingle;

        if (interstitialCampaignLevelCount >= SingletonBehaviour<FirebaseController>.instance.GetInterstitialCampaignLevelCnt())
        {
            if (IronSource.Agent.isInterstitialReady())
            {
                IronSource.Agent.showInterstitial();
                LoadInterstitial();
                interstitialCampaignLevelCount = 0;
                return true;
            }
            else if (!isRestarting && !isStartSingleGame && SingletonBehaviour<AdmobController>.instance.IsInterstitialReady())
            {
                SingletonBehaviour<AdmobController>.instance.InterstitialShow();
                interstitialCampaignLevelCount = 0;
                return true;
            }
        }

        LoadInterstitial();
        return false;
    }

    private IEnumerator _ShowDontLikeAdsPopup()
    {
        // The flag is set only when a menu or in-game UI was found to show the popup, so a miss
        // lets a later close try again.
        if (EncryptedPlayerPrefs.GetInt("DontLikeAdsPopupShowed", 0) == 0)
        {
            // Scaled wait; it starts after InterstitialAdClosedEvent has already set timeScale
            // back to 1.
            yield return new WaitForSeconds(1.5f);
            if (SingletonBehaviour<UIMainMenu>.instance)
            {
                SingletonBehaviour<UIMainMenu>.instance.ShowDontLikeAdsPopup();
                EncryptedPlayerPrefs.SetInt("DontLikeAdsPopupShowed", 1);
            }
            else if (SingletonBehaviour<UIMain>.instance)
            {
                SingletonBehaviour<UIMain>.instance.ShowDontLikeAdsPopup();
                EncryptedPlayerPrefs.SetInt("DontLikeAdsPopupShowed", 1);
            }
        }
    }

    #endregion

    #region Rewarded

    /************* RewardedVideo API *************/
    //Invoked when the RewardedVideo ad view has opened.
    void RewardedVideoAdOpenedEvent()
    {
    }

    //Invoked when the RewardedVideo ad view is about to be closed.
    void RewardedVideoAdClosedEvent()
    {
        Debug.Log("ClosedEvent,  isRewardedVideoWatched: " + isRewardedVideoWatched);
        // The closed flag lets RewardedVideoAdRewardedEvent pay at once if the rewarded callback
        // arrives after this one.
        isVideoClosed = true;
        // The music comes back when the video closes, rewarded or not.
        if (EncryptedPlayerPrefs.GetInt("MusicOn", 1) == 1)
        {
            SingletonBehaviour<BGMusicController>.instance.VolumeOn();
        }
        // Only Revive and DailyRewardX2 have an outcome for a missing reward; other results simply
        // end with none.
        if (isRewardedVideoWatched)
        {
            RewardUser();
        }
        else if (rewardedResult == RewardedResult.Revive || rewardedResult == RewardedResult.DailyRewardX2)
        {
            StartCoroutine(_NotRewarded());
        }
    }

    // The rewarded event may still follow the closed one, so a video without it counts as unrewarded
    // only after a short wait: the base daily reward is paid (not on top of the doubled one), and a
    // revive, whose continue screen is gone, leaves the player on the game-over screen.
    private IEnumerator _NotRewarded()
    {
        // Realtime wait, so it still elapses while timeScale is 0.
        yield return new WaitForSecondsRealtime(1f);
        if (isRewardedVideoWatched)
        {
            yield break;
        }
        if (rewardedResult == RewardedResult.Revive)
        {
            SingletonBehaviour<GameManager>.instance.GameOverScreenShow();
        }
        else
        {
            SingletonBehaviour<DailyRewardController>.instance.GiveRewardAfterVideoCancelled();
        }
    }

    //Invoked when there is a change in the ad availability status.
    void RewardedVideoAvailabilityChangedEvent(bool available)
    {
        isRewardedVideoAvailable = available;
        Debug.Log("IronSource rewardedVideo available: " + available);
    }

    //Invoked when the user completed the video and should be rewarded. 
    private void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        isRewardedVideoWatched = true;
        Debug.Log("RewardedEvent,  isRewardedVideoWatched: " + isRewardedVideoWatched);
        // If the close already happened, the reward is paid here; otherwise the closed handler
        // pays it. Either order gives one RewardUser call.
        if (isVideoClosed)
        {
            RewardUser();
        }
    }

    //Invoked when the video ad starts playing. 
    void RewardedVideoAdStartedEvent()
    {
    }

    //Invoked when the video ad finishes playing. 
    void RewardedVideoAdEndedEvent()
    {
    }

    //Invoked when the Rewarded Video failed to show
    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        // A video that cannot show ends as one closed without a reward.
        RewardedVideoAdClosedEvent();
    }

    public void ShowRewardedVideo(RewardedResult result)
    {
        // Both flags start false, so state from an earlier video is not carried into this one.
        isRewardedVideoWatched = false;
        isVideoClosed = false;
        rewardedResult = result;

        // Music is silenced whatever the setting. The close of the video turns it back on only if
        // MusicOn is 1.
        SingletonBehaviour<BGMusicController>.instance.VolumeOff();
        // With no IronSource video available, Admob is used for every result except DailyRewardX2,
        // which then shows nothing.
        if (isRewardedVideoAvailable)
        {
            IronSource.Agent.showRewardedVideo();
        }
        else if(rewardedResult != RewardedResult.DailyRewardX2)
        {
            SingletonBehaviour<AdmobController>.instance.ShowRewardBasedVideo();
        }
    }

    public void RewardUser()
    {
        // Restores the music if it is enabled, then grants according to rewardedResult.
        int musicOn = EncryptedPlayerPrefs.GetInt("MusicOn", 1);
        if (musicOn == 1)
        {
            SingletonBehaviour<BGMusicController>.instance.VolumeOn();
        }

        if (rewardedResult == RewardedResult.Revive)
        {
            SingletonBehaviour<GameManager>.instance.ContinueGameAfterUnityAd();
            Firebase.Analytics.FirebaseAnalytics.LogEvent("Revive_RV");
        }
        else if (rewardedResult == RewardedResult.SingleX2Coins)
        {
            SingletonBehaviour<GameManager>.instance.GiveX2CoinsAfterUnityAd();
            Firebase.Analytics.FirebaseAnalytics.LogEvent("X2Coins_Single_RV");
        }
        else if (rewardedResult == RewardedResult.CampaignX2Coins)
        {
            // The campaign manager is picked by CampaignIslandNo 0, 1 or 2; any other value grants
            // nothing, though the analytics event is still logged.
            if (SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0)
            {
                SingletonBehaviour<CampaignAManager>.instance.GiveX2CoinsAfterUnityAd();
            }
            else if (SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 1)
            {
                SingletonBehaviour<CampaignBManager>.instance.GiveX2CoinsAfterUnityAd();
            }
            else if (SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 2)
            {
                SingletonBehaviour<CampaignCManager>.instance.GiveX2CoinsAfterUnityAd();
            }

            Firebase.Analytics.FirebaseAnalytics.LogEvent("X2Coins_Campaign_RV");
        }
        else if (rewardedResult == RewardedResult.InGamePotion)
        {
            SingletonBehaviour<UIMain>.instance.InGamePotionActivate();
            Firebase.Analytics.FirebaseAnalytics.LogEvent("Health_Potion_RV");
        }
        else if (rewardedResult == RewardedResult.InGameBow)
        {
            SingletonBehaviour<UIMain>.instance.InGameBowActivate();
        }
        else if (rewardedResult == RewardedResult.InGameArrow)
        {
            SingletonBehaviour<UIMain>.instance.InGameArrowActivate();
        }
        else if (rewardedResult == RewardedResult.InGameShield)
        {
            SingletonBehaviour<UIMain>.instance.InGameShieldActivate();
        }
        else if (rewardedResult == RewardedResult.AutoCollectX2)
        {
            // Only the first campaign map UI that exists receives the doubled auto-collect.
            if (SingletonBehaviour<UICampaignMapA>.instance)
            {
                SingletonBehaviour<UICampaignMapA>.instance.AutoColCoinsX2VideoWatched();
            }
            else if (SingletonBehaviour<UICampaignMapB>.instance)
            {
                SingletonBehaviour<UICampaignMapB>.instance.AutoColCoinsX2VideoWatched();
            }
            else if (SingletonBehaviour<UICampaignMapC>.instance)
            {
                SingletonBehaviour<UICampaignMapC>.instance.AutoColCoinsX2VideoWatched();
            }
        }
        else if (rewardedResult == RewardedResult.DailyRewardX2)
        {
            SingletonBehaviour<DailyRewardController>.instance.GiveX2RewardAfterVideo();
        }
    }
    #endregion
}
