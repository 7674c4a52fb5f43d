/*
 * Checks the outside services of the game through the main menu and play scenes: rewarded and
 * interstitial ads, in-app purchases and offers, remote config, the offerwall, reminders, map
 * images and the own ad, music and sound, Play Games and mail. Each test sets the service side
 * first, through remote config values, prefs or flags on the service types, then plays the game
 * and reads back prefs, music volume, active objects and service counters. Field reads private
 * fields by reflection, because the music and sound sources are not public. The second half covers
 * failures: videos that fail or skip, missing sign-in, a failed fetch and an unreachable server.
 */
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

/// <summary>The services on the Managers object and the main menu.</summary>
public class ServicesTests : GameTest
{
    /// <summary>Past the splash: the main menu is open.</summary>
    static void ToMenu() { Engine.Run(3.2f); }

    /// <summary>
    /// Walks from the object's own type up through its base types and returns the first field with
    /// the given name, public or not. DeclaredOnly makes each level look only at its own fields, so
    /// base-class private fields are found too. Throws MissingFieldException when no level has the
    /// field, and the cast throws when the type is wrong.
    /// </summary>
    static T Field<T>(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new MissingFieldException(name);
    }

    /// <summary>
    /// The background music source; its volume tells whether music is on (0.8 or 1) or muted (0).
    /// </summary>
    static AudioSource Music => Field<AudioSource>(BGMusicController.instance, "source");
    /// <summary>
    /// Counts the object's parents, so an object inside a hidden panel reads as inactive.
    /// </summary>
    static bool Active(string name) => Host.Find(name).activeInHierarchy;
    static int Diamonds => EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
    static string Text(string name) => Host.Find(name).GetComponent<Text>().text;

    /// <summary>The own ad popup of the first launch is closed: the daily reward popup comes.</summary>
    void ToDailyReward()
    {
        ToMenu();
        Engine.Run(1f);
        Do("button OwnAdHomeButton");
        Assert.True(DailyRewardController.instance.DailyRewardPopup.activeSelf);
    }

    /// <summary>An enemy arrow hits the player's head: the continue screen comes.</summary>
    static void Die()
    {
        GameObject arrow = null;
        // Waits up to 600 frames for an enemy arrow that has been thrown and is flying under
        // physics (not kinematic). Each loop step runs one frame.
        for (int i = 0; i < 600 && !arrow; i++, Engine.Frame())
            arrow = UnityEngine.Object.FindObjectsOfType<EnemyArrowMovement>().FirstOrDefault(a => a.isThrown && !a.GetComponent<Rigidbody2D>().isKinematic)?.gameObject;
        // Forces the arrow to touch the player's head instead of waiting for it to land there.
        Assert.True(Engine.Contact(arrow, Host.Find("Player/head")));
        // Time for the death to show the continue screen.
        Engine.Run(2.1f);
    }

    // ---- each service as used ----

    [Fact]
    public void RewardedVideoMutesTheMusicAndDoublesTheDailyReward()
    {
        ToDailyReward();
        // The music starts at full volume, 1.
        Assert.Equal(1f, Music.volume);

        Do("button X2Button");
        // The music is muted while the video plays.
        Assert.Equal(0f, Music.volume);
        Engine.Run(3f);

        Assert.Equal(1, IronSource.RewardedVideosShown);
        // After the video the music comes back at the volume of its setting, 0.8, not at its
        // starting 1.
        Assert.Equal(0.8f, Music.volume);
        // Doubled reward: 4 diamonds, against the 2 paid when the video fails.
        Assert.Equal(4, Diamonds);
        Assert.Equal(2000, EncryptedPlayerPrefs.GetInt("CoinCount", 0));
        Assert.False(DailyRewardController.instance.DailyRewardPopup.activeSelf);
    }

    [Fact]
    public void InterstitialsOnRestartAndHomeKeepTheIntervalAndTheSecondBringsTheDontLikeAdsPopup()
    {
        FirebaseRemoteConfig.SetServerValue("interstitial_ad_android", true);
        FirebaseRemoteConfig.SetServerValue("Interstitial_Single_Time_Interval_android", 30);
        FirebaseRemoteConfig.SetServerValue("Interstitial_Campaign_Level_Count_android", 2);
        Do("pref ShowAd 1");
        ToMenu();
        Engine.Run(2.5f);
        // The banner exists but stays hidden on the menu and shows only in play.
        Assert.False(BannerView.Created.Single().IsVisible);
        Do("scene SingleMain\nwait 0.1");
        Assert.True(BannerView.Created.Single().IsVisible);

        Do("button PauseButton\nbutton PauseRestartButton\nbutton RestartYesButton\nwait 0.1");
        // The first restart comes too soon in the interval, so no ad is shown.
        Assert.Equal(0, IronSource.InterstitialsShown);
        Engine.Run(25f);
        Do("button PauseButton\nbutton PauseRestartButton\nbutton RestartYesButton");
        Assert.Equal(1, IronSource.InterstitialsShown);
        Engine.Run(1f);
        Assert.Equal(0.8f, Music.volume); // back on after the ad (it starts at 1)
        // The game must run at normal speed again once the ad closes.
        Assert.Equal(1f, Time.timeScale);

        Engine.Run(30f);
        Die();
        Engine.Run(3.1f);
        Do("button GameOverHomeButton\nwait 2");
        Assert.Equal(2, IronSource.InterstitialsShown);
        // The second interstitial brings the popup, and pressing OK is saved so it stays away.
        Assert.True(Active("DontLikeAdsPopup"));
        Do("button DontLikeAdsOkButton");
        Assert.True(Active("IAPPanel"));
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("DontLikeAdsPopupShowed", 0));

        // With a count of 2, the first campaign call shows nothing and the second does, making 3;
        // the popup does not come a second time.
        Do("call IronSourceController.ShowInterstitialCampaign false false");
        Assert.Equal(2, IronSource.InterstitialsShown);
        Do("call IronSourceController.ShowInterstitialCampaign false false\nwait 2");
        Assert.Equal(3, IronSource.InterstitialsShown);
        Assert.False(Active("DontLikeAdsPopup"));
    }

    [Fact]
    public void PlayStartsTheEndlessGameAfterItsInterstitialEvenAfterACampaignLevelAndTheTutorialFirst()
    {
        FirebaseRemoteConfig.SetServerValue("Interstitial_Single_Time_Interval_android", 0);
        Do("pref ShowAd 1\npref TutorialFinished 1");
        ToMenu();
        Do("scene CampaignMapA\nwait 0.5\nbutton Town-1\nwait 0.5\nscene MainMenu\nwait 2");
        Assert.True(InventoryController.instance.CampaignMode);

        Do("button PlayButton");
        Assert.Equal(1, IronSource.InterstitialsShown);
        // The scene does not change until the ad has closed.
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Do("wait 1");
        Assert.Equal("SingleMain", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.False(InventoryController.instance.CampaignMode);

        Do("pref ShowAd 0\npref TutorialFinished 0\nscene MainMenu\nwait 0.5\nbutton PlayButton");
        Assert.Equal("Tutorial", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Ads off: the count stays at the one shown before.
        Assert.Equal(1, IronSource.InterstitialsShown);
    }

    [Fact]
    public void TheMusicAndSoundSwitchesFlipTheirSettingAtOnce()
    {
        ToMenu();
        Do("button MusicButton");
        Assert.Equal(0, EncryptedPlayerPrefs.GetInt("MusicOn", 1));
        Assert.Equal(0f, Music.volume);
        Do("button MusicButton");
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("MusicOn", 1));
        Assert.Equal(0.8f, Music.volume);

        Do("button SoundButton");
        Assert.Equal(0, EncryptedPlayerPrefs.GetInt("SFXOn", 1));
        int played = Field<AudioSource>(SoundController.instance, "source").playCount;
        Do("call UIMainMenu.DiamondAdd 5");
        Assert.Equal(played, Field<AudioSource>(SoundController.instance, "source").playCount);
    }

    [Fact]
    public void ADiamondPackIsAddedOnlyWhenTheStorePaysAndThenAdsAreOff()
    {
        GameOfWhales.AddOffer(new SpecialOffer("offer1", "500diamonds", 1f, 2f, DateTime.UtcNow.AddHours(1)));
        Do("pref ShowAd 1");
        ToMenu();
        Do("call UIMainMenu.ShowDontLikeAdsPopup\nbutton DontLikeAdsOkButton");

        Do("button Buy90Button");
        Engine.Frame(2);
        Assert.Equal(0, Diamonds);
        // A decline is reported to the purchase failure handler with its reason.
        Assert.Equal(PurchaseFailureReason.PaymentDeclined, UnityPurchasing.Failed.Single().Value);

        UnityPurchasing.StorePays = true;
        Do("button Buy90Button");
        Engine.Frame(2);
        Do("button Buy500Button");
        Engine.Frame(2);

        Assert.Equal(90 + 1000, Diamonds);
        Assert.Equal("1090", Text("IAPPanel/DiamondText"));
        Assert.Equal(0, EncryptedPlayerPrefs.GetInt("ShowAd", 1));
        // Both purchases are reported to GameOfWhales in order by product id.
        Assert.Equal(new[] { "90diamonds", "500diamonds" }, GameOfWhales.Purchases.Select(p => p.Sku));
        // Every purchase must be finished, so none are left pending.
        Assert.Empty(UnityPurchasing.unfinished);

        Restart();
        Engine.Run(6f);
        Assert.Empty(BannerView.Created);
        Assert.False(IronSource.Agent.isInterstitialReady());
    }

    [Fact]
    public void OfferwallCreditsBecomeDiamondsOnceOnTheOpenScreen()
    {
        IronSource.AddOfferwallCredits(50);
        ToMenu();
        Engine.Run(2.5f);
        Assert.Equal(50, Diamonds);
        Assert.Equal("50", Text("DiamondsText"));

        Do("scene SingleMain\nwait 0.1");
        IronSource.AddOfferwallCredits(30);
        Do("call UIMain.ButtonOfferWall");
        // The game is paused while the offerwall is open and runs again when it closes.
        Assert.Equal(0f, Time.timeScale);
        Engine.Frame(5);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(80, Diamonds);
        // The log shows the total credits and how much of it has already become diamonds; both are
        // 80, so nothing is paid twice.
        Assert.Contains("totalCredits = 80  realized = 80", Log.ToString());

        Do("scene Shop\nwait 0.1");
        IronSource.AddOfferwallCredits(20);
        Do("call UIShop.ButtonOfferWall");
        Engine.Frame(5);
        Assert.Equal(100, Diamonds);
    }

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

    [Fact]
    public void OfferBadgesFollowOffersAppearingAndDisappearing()
    {
        ToMenu();
        Assert.False(Active("SpecialOfferButton"));

        GameOfWhales.AddOffer(new SpecialOffer("offer2", "2500diamonds", 1f, 1.5f, DateTime.UtcNow.AddHours(1)));
        Do("scene MainMenu\nwait 0.1");
        Assert.True(Active("SpecialOfferButton"));
        Do("call UIMainMenu.ShowDontLikeAdsPopup\nbutton DontLikeAdsOkButton");
        Assert.True(Active("IAPPanel/Offer2500"));
        Assert.Equal("3750", Text("IAPPanel/Offer2500/AmountText"));
        Assert.False(Active("IAPPanel/Offer90"));

        GameOfWhales.WithdrawOffer("2500diamonds");
        Assert.False(Active("SpecialOfferButton"));
        Assert.False(Active("IAPPanel/Offer2500"));
        // An offer that has been withdrawn counts as disappeared.
        Assert.True(GoWController.instance.IsOfferDisappeared(new SpecialOffer("offer2", "2500diamonds", 1f, 1.5f, DateTime.UtcNow)));
        GameOfWhales.AddOffer(new SpecialOffer("offer3", "Bow3", 0.5f, 1f, DateTime.UtcNow.AddHours(1)));
        Do("scene Shop\nwait 0.1");
        Assert.True(Active("bowIndicator"));
        Assert.Equal("1", Text("bowIndicatorText"));
        GameOfWhales.WithdrawOffer("Bow3");
        Assert.False(Active("bowIndicator"));
        GameOfWhales.DeliverPush(null, "camp7", "Sale", "Diamonds x1.5");
        // A push that is delivered is answered with its campaign id.
        Assert.Equal("camp7", GameOfWhales.PushesReacted.Single());
    }

    [Fact]
    public void RemindersAreScheduledForTheRemoteDayAndTheComingSaturdayEvening()
    {
        FirebaseRemoteConfig.SetServerValue("local_notification_1_after_days", 3);
        ToMenu();

        Assert.Equal(2, NotificationManager.Scheduled.Count);
        var weekly = NotificationManager.Scheduled.Single(n => n.Repeat);
        var next = NotificationManager.Scheduled.Single(n => !n.Repeat);
        // Delay is relative to now, so adding it to now gives the calendar time the reminder
        // fires.
        DateTime saturday = DateTime.Now + weekly.Delay, day = DateTime.Now + next.Delay;
        Assert.Equal(DayOfWeek.Saturday, saturday.DayOfWeek);
        Assert.Equal(new TimeSpan(18, 55, 0), new TimeSpan(saturday.Hour, saturday.Minute, 0));
        Assert.Equal(TimeSpan.FromDays(7), weekly.RepeatInterval);
        Assert.InRange((saturday.Date - DateTime.Today).TotalDays, 0, 7);
        Assert.Equal(DateTime.Today.AddDays(DateTime.Today.DayOfWeek == DayOfWeek.Thursday ? 4 : 3), day.Date);
        Assert.Equal("Archers", next.Title);
    }

    [Fact]
    public void MapImagesAreSavedAndTheOwnAdShowsThePromotedApp()
    {
        Directory.CreateDirectory(DataPath);
        // Writes junk to the first image file before the restart, so the last check proves the
        // download overwrites files that are already there.
        File.WriteAllText(Path.Combine(DataPath, RemoteImageDownloader.instance.GetFileName(0)), "cut");
        Restart();
        ToMenu();
        Engine.Run(1f);
        var image = Host.Find("OwnAdPopup/AdImage").GetComponent<Image>();
        Assert.True(image.gameObject.activeInHierarchy);
        Assert.Equal(1, image.sprite.texture.width);
        Do("button OwnAdDownloadButton");
        Assert.Equal("market://details?id=com.example.promoted", Engine.OpenedUrls.Single());
        Assert.False(Active("OwnAdPopup"));

        for (int i = 0; i < 108; i++)
        {
            Assert.True(RemoteImageDownloader.instance.IsImagedSavedToPlayerPrefs(i));
            Assert.True(File.Exists(Path.Combine(DataPath, RemoteImageDownloader.instance.GetFileName(i))));
        }
        Assert.NotEqual("cut", File.ReadAllText(Path.Combine(DataPath, RemoteImageDownloader.instance.GetFileName(0))));
    }

    [Fact]
    public void TextsShowTheirKeyMusicFollowsTheSceneAndSettingsSilenceIt()
    {
        ToMenu();
        var ui = Host.Find("HighscoreText").GetComponent<Text>();
        Assert.Equal(LocalizationManager.Instance.GetText("HIGHSCORE"), ui.text);
        Assert.NotEqual("HIGHSCORE", ui.text);
        Assert.Same(LocalizationManager.Instance.CocogooseFont, ui.font);
        Assert.Equal(LocalizationManager.Instance.GetText("WATCH_VIDEO_1"), Host.Find("WatchVideoText").GetComponent<TextMesh>().text);
        Assert.Equal("mainMenuClip", Music.clip.name);
        Assert.True(Music.isPlaying);
        Do("scene SingleMain\nwait 0.1");
        Assert.Equal("singlePlayerClip", Music.clip.name);
        Do("scene MainMenu\nwait 0.1");
        Assert.Equal("mainMenuClip", Music.clip.name);
        int played = Field<AudioSource>(SoundController.instance, "source").playCount;
        Do("call UIMainMenu.DiamondAdd 5");
        Assert.Equal(played + 1, Field<AudioSource>(SoundController.instance, "source").playCount);

        Do("pref MusicOn 0\npref SFXOn 0");
        Restart();
        ToMenu();
        Assert.Equal(0f, Music.volume);
        played = Field<AudioSource>(SoundController.instance, "source").playCount;
        Do("call UIMainMenu.DiamondAdd 5");
        Assert.Equal(played, Field<AudioSource>(SoundController.instance, "source").playCount);
        Assert.Equal(10, Diamonds);
    }

    [Fact]
    public void ASignedInPlayerReachesPlayGamesAndMailCarriesTheDevice()
    {
        Do("pref SingleMaxKillStreak 7");
        ToMenu();
        Engine.Run(1.5f);
        Do("button LeaderboardButton");
        Assert.Equal(1, PlayGamesPlatform.LeaderboardUIShown);
        Do("call GPGSController.UnlockingAchievement first_blood\ncall GPGSController.UnlockingAchievement first_blood");
        Assert.Equal(1, PlayGamesPlatform.Achievements["first_blood"]);

        Do("call SendMail.OpenMailApp");
        // The opened mailto link is unescaped before its text is checked.
        string mail = Uri.UnescapeDataString(Engine.OpenedUrls.Single());
        Assert.StartsWith("mailto:feedback@studio.example?subject=", mail);
        Assert.Contains("Model: " + SystemInfo.deviceModel, mail);
        Assert.Contains("OS: " + SystemInfo.operatingSystem, mail);

        Do("scene SingleMain\nwait 0.1");
        Die();
        Engine.Run(3.1f);
        Assert.Equal(7, PlayGamesPlatform.Scores.Values.Single());
    }

    // ---- rules and error paths ----

    [Fact]
    public void AVideoThatFailsToShowPaysOnlyTheBaseRewardAndGivesTheMusicBack()
    {
        ToDailyReward();
        IronSource.NextVideoFailsToShow = true;
        Do("button X2Button");
        Engine.Run(3f);
        Assert.Equal(2, Diamonds);
        Assert.Equal(0.8f, Music.volume);
        Assert.False(DailyRewardController.instance.DailyRewardPopup.activeSelf);
    }

    [Fact]
    public void ASkippedReviveVideoEndsOnTheGameOverScreen()
    {
        ToMenu();
        Do("scene SingleMain\nwait 0.1");
        Die();
        IronSource.NextVideoSkipsReward = true;
        Do("button ContinueVideoButton");
        Engine.Run(0.5f);
        Assert.False(Active("GameOverScreen"));
        Engine.Run(1.5f);
        Assert.True(Active("GameOverScreen"));
        Assert.True(GameManager.instance.IsGameOver);
        Assert.Equal(0.8f, Music.volume);
    }

    [Fact]
    public void AnAutoCollectVideoFromAdMobDoublesTheMapCoins()
    {
        ToMenu();
        // The prefs unlock a town with an auto-collect level, so the map can offer the doubled
        // collection.
        Do("pref Campaign_A_UnlockedLevel 4\npref Campaign_A_Town3StartTime 2020,1,1,0,0,0\npref Campaign_A_AutoCollectLevel3 1");
        Do("scene CampaignMapA\nwait 2");
        IronSourceEvents.VideoAvailabilityChanged(false);
        Do("button AutoColCoinsX2\nwait 0.5");
        Assert.Equal(1, RewardBasedVideoAd.Shown);
        Assert.Equal(200, EncryptedPlayerPrefs.GetInt("CoinCount", 0));
        Assert.False(Active("AutoColCoinsPopup"));
        Assert.Equal(0.8f, Music.volume);
    }

    [Fact]
    public void AdsTurnedOnAfterTheStartSetupShowTheNextInterstitialWithoutError()
    {
        FirebaseRemoteConfig.SetServerValue("interstitial_ad_android", true);
        ToMenu();
        Engine.Run(3f);
        Assert.False(AdmobController.instance.InterstitialShow());
        Do("pref ShowAd 1");
        Engine.Run(120f);
        Do("call IronSourceController.ShowInterstitial false false");
        Assert.Equal(0, IronSource.InterstitialsShown);
        Do("call IronSourceController.ShowInterstitial false false");
        Assert.Equal(1, IronSource.InterstitialsShown);
    }

    [Fact]
    public void WithoutSignInTheLeaderboardButtonTurnsOffAndNothingIsReported()
    {
        Do("scene MainMenu");
        Engine.Run(1.5f);
        Assert.False(Host.Find("LeaderboardButton").GetComponent<Button>().interactable);
        GPGSController.instance.ReportScore2Leaderboard(10);
        GPGSController.instance.UnlockingAchievement("first_blood");
        Assert.Empty(PlayGamesPlatform.Scores);
        Assert.Empty(PlayGamesPlatform.Achievements);

        // Signing in later turns the button back on.
        Do("call GPGSController.InitializeGooglePlayGames");
        Engine.Run(3f);
        Do("button LeaderboardButton");
        Assert.Equal(1, PlayGamesPlatform.LeaderboardUIShown);
    }

    [Fact]
    public void AFailedFetchKeepsEveryDefault()
    {
        FirebaseRemoteConfig.FetchFails = true;
        FirebaseRemoteConfig.SetServerValue("banner_ad_android", false);
        Engine.Run(1f);
        Assert.True(FirebaseController.instance.GetBannerAdValue());
        Assert.Equal(120f, FirebaseController.instance.GetInterstitialSingleTimeInterval());
    }

    [Fact]
    public void TheSamePromotionIsNotShownAgainAndAnUnreachableServerSkipsIt()
    {
        ToMenu();
        Restart();
        ToMenu();
        Engine.Run(2.5f);
        Assert.False(Active("OwnAdPopup"));
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("OwnAdInstalled", 0));

        // The web folder is shared by all tests, so it is restored in finally even when an
        // assertion fails.
        string web = SceneTable.WebFolder;
        SceneTable.WebFolder = Path.Combine(DataPath, "empty");
        try
        {
            Directory.CreateDirectory(SceneTable.WebFolder);
            // Clears the saved mark, so only the unreachable server can keep the popup away.
            PlayerPrefs.DeleteAll();
            Restart();
            ToMenu();
            Engine.Run(2.5f);
            Assert.False(Active("OwnAdPopup"));
            Assert.False(OwnAdController.instance.IsAdLoaded);
        }
        finally { SceneTable.WebFolder = web; }
    }
}
