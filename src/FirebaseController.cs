/*
 * Holds game tuning values (ad toggles, notification delays, rate-prompt thresholds, special-offer
 * times and interstitial pacing), each with a coded default, and replaces them with Firebase
 * Remote Config values once a fetch succeeds. Start checks Firebase dependencies and calls
 * FetchDataAsync only when they are available. FetchDataAsync registers the current field values
 * as defaults and starts a fetch. FetchComplete then activates the result and copies every key
 * back into its field. The getters just return the fields, so callers see the defaults until that
 * copy runs and the remote values after it.
 */
using UnityEngine;
using Firebase;
using System;
using System.Threading.Tasks;
using Firebase.RemoteConfig;

public class FirebaseController : SingletonBehaviour<FirebaseController>
{
    /// <summary>
    /// These are coded defaults. Each getter returns them until FetchComplete overwrites them, and
    /// FetchDataAsync registers them as remote defaults, so a missing key reads back as the same
    /// value.
    /// </summary>
    bool interstitialAd;
    bool bannerAd = true;
    int localNotif1AfterDays = 2;
    int localNotif2AfterDays = 3;
    int localNotif3AfterDays = 7;
    int localNotif4AfterDays = 15;
    bool mainMenuInterstitial = true;
    int rateScreenShowAfterMinutes = -1;
    int rateScreenShow1AfterLevel = 2;
    int rateScreenShow2AfterLevel = 11;
    int rateScreenShow3AfterLevel = 16;

    /// <summary>
    /// Special-offer times all default to 20 except the chukonu bow at 10; nothing in this code
    /// fixes their unit.
    /// </summary>
    int specialOfferLovelyBowTime = 20;
    int specialOfferCompoundBowTime = 20;
    int specialOfferIndianBowTime = 20;
    int specialOfferSorcererBowTime = 20;
    int specialOfferElvisBowTime = 20;
    int specialOfferChukonuBowTime = 10;
    int specialOfferFlamingArrowTime = 20;
    int specialOfferPiercingArrowTime = 20;
    int specialOfferIceShieldTime = 20;
    int specialOfferFireShieldTime = 20;
    /// <summary>
    /// Interstitial pacing is a level count and an interval; the interval is a float, but
    /// FetchComplete fills it from a whole-number read.
    /// </summary>
    int interstitialCampaignLevelCnt = 3;
    float interstitialSingleTimeInterval = 120;


    /// <summary>
    /// Starts as UnavailableOther rather than Available, so nothing treats Firebase as ready before
    /// the dependency check has reported.
    /// </summary>
    DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    private void Start()
    {
        FirebaseApp.LogLevel = LogLevel.Info;
        // The check runs asynchronously; the lambda receives its result, and the fetch starts from
        // there only when every dependency resolved.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                FetchDataAsync();
            }
            else
            {
                Debug.Log("Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
        // Keeps this object alive across scene loads so the fetched values stay reachable after
        // the first scene.
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Returns the continuation task, so awaiting it waits for FetchComplete to finish copying
    /// values, not just for the network fetch.
    /// </summary>
    public Task FetchDataAsync()
    {
        Debug.Log("Fetching data...");
        // Keys the remote table lacks answer these coded defaults rather than 0/false.
        FirebaseRemoteConfig.SetDefaults(new System.Collections.Generic.Dictionary<string, object> {
            { "banner_ad_android", bannerAd }, { "interstitial_ad_android", interstitialAd }, { "main_menu_interstitial", mainMenuInterstitial },
            { "Interstitial_Campaign_Level_Count_android", interstitialCampaignLevelCnt }, { "Interstitial_Single_Time_Interval_android", interstitialSingleTimeInterval },
            { "local_notification_1_after_days", localNotif1AfterDays }, { "local_notification_2_after_days", localNotif2AfterDays },
            { "local_notification_3_after_days", localNotif3AfterDays }, { "local_notification_4_after_days", localNotif4AfterDays },
            { "rate_screen_show_after_minutes", rateScreenShowAfterMinutes }, { "rate_screen_show_1_level", rateScreenShow1AfterLevel },
            { "rate_screen_show_2_level", rateScreenShow2AfterLevel }, { "rate_screen_show_3_level", rateScreenShow3AfterLevel },
            { "special_offer_lovely_bow_time", specialOfferLovelyBowTime }, { "special_offer_compound_bow_time", specialOfferCompoundBowTime },
            { "special_offer_indian_bow_time", specialOfferIndianBowTime }, { "special_offer_sorcerer_bow_time", specialOfferSorcererBowTime },
            { "special_offer_elvis_bow_time", specialOfferElvisBowTime }, { "special_offer_chukonu_bow_time", specialOfferChukonuBowTime },
            { "special_offer_flaming_arrow_time", specialOfferFlamingArrowTime }, { "special_offer_piercing_arrow_time", specialOfferPiercingArrowTime },
            { "special_offer_ice_shield_time", specialOfferIceShieldTime }, { "special_offer_fire_shield_time", specialOfferFireShieldTime } });
        // A zero cache expiration asks for fresh values on every call instead of reusing cached
        // ones, though the service may still throttle the request.
        System.Threading.Tasks.Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
        return fetchTask.ContinueWith(FetchComplete);
    }

	/// <summary>
	/// Runs however the fetch ended; the field copy happens only on success, while the status
	/// switch below runs in every case.
	/// </summary>
	void FetchComplete(Task fetchTask)
    {
        if (fetchTask.IsCanceled)
        {
            Debug.Log("Fetch canceled.");
        }
        else if (fetchTask.IsFaulted)
        {
            Debug.Log("Fetch encountered an error.");
        }
        else if (fetchTask.IsCompleted)
        {
            // IsCompleted is also true for canceled and faulted tasks, so reaching this branch
            // means a clean finish only because those two are tested first.
            Debug.Log("Fetch completed successfully!");
            // Activation comes before the reads so GetValue returns the freshly fetched set rather
            // than the previously active one.
            FirebaseRemoteConfig.ActivateFetched();
            bannerAd = FirebaseRemoteConfig.GetValue("banner_ad_android").BooleanValue;
            interstitialAd = FirebaseRemoteConfig.GetValue("interstitial_ad_android").BooleanValue;
            // Numbers arrive as long and are narrowed with an int cast; in the default unchecked
            // context, a value outside int range keeps only its low 32 bits.
            interstitialCampaignLevelCnt = (int)FirebaseRemoteConfig.GetValue("Interstitial_Campaign_Level_Count_android").LongValue;
            // No cast is needed here because long converts implicitly to float, so a remote 120
            // becomes 120f.
            interstitialSingleTimeInterval = FirebaseRemoteConfig.GetValue("Interstitial_Single_Time_Interval_android").LongValue;
            localNotif1AfterDays = (int)FirebaseRemoteConfig.GetValue("local_notification_1_after_days").LongValue;
            localNotif2AfterDays = (int)FirebaseRemoteConfig.GetValue("local_notification_2_after_days").LongValue;
            localNotif3AfterDays = (int)FirebaseRemoteConfig.GetValue("local_notification_3_after_days").LongValue;
            localNotif4AfterDays = (int)FirebaseRemoteConfig.GetValue("local_notification_4_after_days").LongValue;
            mainMenuInterstitial = FirebaseRemoteConfig.GetValue("main_menu_interstitial").BooleanValue;
            rateScreenShowAfterMinutes = (int)FirebaseRemoteConfig.GetValue("rate_screen_show_after_minutes").LongValue;
            rateScreenShow1AfterLevel = (int)FirebaseRemoteConfig.GetValue("rate_screen_show_1_level").LongValue;
            rateScreenShow2AfterLevel = (int)FirebaseRemoteConfig.GetValue("rate_screen_show_2_level").LongValue;
            rateScreenShow3AfterLevel = (int)FirebaseRemoteConfig.GetValue("rate_screen_show_3_level").LongValue;

            specialOfferLovelyBowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_lovely_bow_time").LongValue;
            specialOfferCompoundBowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_compound_bow_time").LongValue;
            specialOfferIndianBowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_indian_bow_time").LongValue;
            specialOfferSorcererBowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_sorcerer_bow_time").LongValue;
            specialOfferElvisBowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_elvis_bow_time").LongValue;
            specialOfferChukonuBowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_chukonu_bow_time").LongValue;
            specialOfferFlamingArrowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_flaming_arrow_time").LongValue;
            specialOfferPiercingArrowTime = (int)FirebaseRemoteConfig.GetValue("special_offer_piercing_arrow_time").LongValue;
            specialOfferIceShieldTime = (int)FirebaseRemoteConfig.GetValue("special_offer_ice_shield_time").LongValue;
            specialOfferFireShieldTime = (int)FirebaseRemoteConfig.GetValue("special_offer_fire_shield_time").LongValue;
        }
        // Info describes the most recent fetch whichever branch above ran, and is used here for
        // logging and another activation.
        ConfigInfo info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                FirebaseRemoteConfig.ActivateFetched();
                Debug.Log("Remote data loaded and ready, last fetch time: " + info.FetchTime);
                break;
            case LastFetchStatus.Failure:
                // Only Error and Throttled are logged; any other failure reason passes with no
                // message.
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }
    }

    /// <summary>
    /// Each getter returns the field's current value without triggering a fetch.
    /// </summary>
    public bool GetBannerAdValue()
    {
        return bannerAd;
    }
    public bool GetInterstitialAdValue()
    {
        return interstitialAd;
    }
    /// <summary>
    /// Maps notifNo 1 to 4 onto the four delay fields; any other number, such as 0 or 5, returns
    /// -1.
    /// </summary>
    public int GetLocalNotifAfterDaysValue(int notifNo)
    {
        switch (notifNo)
        {
            case 1: return localNotif1AfterDays; 
            case 2: return localNotif2AfterDays; 
            case 3: return localNotif3AfterDays; 
            case 4: return localNotif4AfterDays; 
        }
        return -1;
    }
    public bool GetMainmenuInsterstitialValue()
    {
        return mainMenuInterstitial;
    }
    /// <summary>
    /// Returns -1 until a fetch supplies another value, since that is the coded default.
    /// </summary>
    public int GetRateScreenShowTime()
    {
        return rateScreenShowAfterMinutes;
    }
    public int GetRateScreenShow1Level()
    {
        return rateScreenShow1AfterLevel;
    }
    public int GetRateScreenShow2Level()
    {
        return rateScreenShow2AfterLevel;
    }
    public int GetRateScreenShow3Level()
    {
        return rateScreenShow3AfterLevel;
    }

    public int GetSpecialOfferLovelyBowTime()
    {
        return specialOfferLovelyBowTime;
    }
    public int GetSpecialOfferCompoundBowTime()
    {
        return specialOfferCompoundBowTime;
    }
    public int GetSpecialOfferIndianBowTime()
    {
        return specialOfferIndianBowTime;
    }
    public int GetSpecialOfferSorcererBowTime()
    {
        return specialOfferSorcererBowTime;
    }
    public int GetSpecialOfferElvisBowTime()
    {
        return specialOfferElvisBowTime;
    }
    public int GetSpecialOfferChukonuBowTime()
    {
        return specialOfferChukonuBowTime;
    }
    public int GetSpecialOfferFlamingArrowTime()
    {
        return specialOfferFlamingArrowTime;
    }
    public int GetSpecialOfferPiercingArrowTime()
    {
        return specialOfferPiercingArrowTime;
    }
    public int GetSpecialOfferIceShieldTime()
    {
        return specialOfferIceShieldTime;
    }
    public int GetSpecialOfferFireShieldTime()
    {
        return specialOfferFireShieldTime;
    }
    public int GetInterstitialCampaignLevelCnt()
    {
        return interstitialCampaignLevelCnt;
    }
    public float GetInterstitialSingleTimeInterval()
    {
        return interstitialSingleTimeInterval;
    }
}
