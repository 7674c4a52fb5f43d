using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using Firebase.RemoteConfig;
using GoogleMobileAds.Api;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The services on the Managers object and the main menu (issue 9).</summary>
public class ServicesTests : GameTest
{
    /// <summary>Past the splash: the main menu is open. Frames leave the web stand-in real time to answer.</summary>
    static void ToMenu() { Run(3.2f); }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Engine.FrameTime) { Engine.Frame(); System.Threading.Thread.Sleep(1); }
    }

    static T Field<T>(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new MissingFieldException(name);
    }

    static AudioSource Music => Field<AudioSource>(BGMusicController.instance, "source");
    static bool Active(string name) => Host.Find(name).activeInHierarchy;
    static int Diamonds => EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
    static string Text(string name) => Host.Find(name).GetComponent<Text>().text;

    // ---- one test per job ----

    [Fact]
    public void RemoteConfigAppliesTheTableAndKeepsTheDefaultsOfMissingKeys()
    {
        FirebaseRemoteConfig.SetServerValue("banner_ad_android", false);
        FirebaseRemoteConfig.SetServerValue("interstitial_ad_android", true);
        FirebaseRemoteConfig.SetServerValue("Interstitial_Single_Time_Interval_android", 45);
        FirebaseRemoteConfig.SetServerValue("rate_screen_show_2_level", 9);
        FirebaseRemoteConfig.SetServerValue("special_offer_ice_shield_time", 5);
        FirebaseRemoteConfig.SetServerValue("local_notification_1_after_days", 4);
        Engine.Run(1f);

        var fc = FirebaseController.instance;
        Assert.False(fc.GetBannerAdValue());
        Assert.True(fc.GetInterstitialAdValue());
        Assert.Equal(45f, fc.GetInterstitialSingleTimeInterval());
        Assert.Equal(9, fc.GetRateScreenShow2Level());
        Assert.Equal(5, fc.GetSpecialOfferIceShieldTime());
        Assert.Equal(4, fc.GetLocalNotifAfterDaysValue(1));
        // keys the table lacks
        Assert.Equal(3, fc.GetInterstitialCampaignLevelCnt());
        Assert.Equal(2, fc.GetRateScreenShow1Level());
        Assert.Equal(10, fc.GetSpecialOfferChukonuBowTime());
        Assert.Equal(3, fc.GetLocalNotifAfterDaysValue(2));
        Assert.True(fc.GetMainmenuInsterstitialValue());
        Assert.Equal(-1, fc.GetRateScreenShowTime());
    }

    // ---- rules and error paths ----

    [Fact]
    public void AFailedFetchKeepsEveryDefault()
    {
        FirebaseRemoteConfig.FetchFails = true;
        FirebaseRemoteConfig.SetServerValue("banner_ad_android", false);
        Engine.Run(1f);
        Assert.True(FirebaseController.instance.GetBannerAdValue());
        Assert.Equal(120f, FirebaseController.instance.GetInterstitialSingleTimeInterval());
    }
}
