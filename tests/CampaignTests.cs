using System;
using System.Linq;
using Firebase.RemoteConfig;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The campaign: maps A, B and C, their towns, chest and rate popup, and campaign battles in SingleMain.</summary>
public class CampaignTests : GameTest
{
    static void Pref(string key, int value) { EncryptedPlayerPrefs.SetInt(key, value); }
    static int Pref(string key) { return EncryptedPlayerPrefs.GetInt(key, 0); }
    static string Scene() { return SceneManager.GetActiveScene().name; }
    static GameObject Find(string path) { return Host.Find(path); }
    /// <summary>
    /// A town counts as playable when its Button is interactable.
    /// </summary>
    static bool Playable(string town) { return Find(town).GetComponent<Button>().interactable; }
    /// <summary>
    /// Progress is the kill count shown on LevelSlider followed by the island letter.
    /// </summary>
    static float Progress(string island) { return Find("LevelSlider" + island).GetComponent<Slider>().value; }

    /// <summary>Opens a map after the splash, with the given saved values.</summary>
    void OpenMap(string map, string prefs = "")
    {
        Engine.Run(3.2f);
        Do(prefs);
        Do("scene " + map);
        Engine.Run(0.5f);
    }

    /// <summary>Opens the map and plays the town (through "fight again" when it was passed).</summary>
    void PlayTown(string map, int town, string prefs = "")
    {
        // TutorialFinished is set because town 1 otherwise opens the Tutorial scene, as the second
        // test shows.
        OpenMap(map, "pref TutorialFinished 1\n" + prefs);
        // The popup is checked after the town button: it is active only for a town already passed.
        var fightAgain = Find("FightAgainPopup");
        Do("button Town-" + town);
        if (fightAgain.activeSelf)
        {
            Do("button FightAgainYes");
        }
        Engine.Run(0.5f);
        Assert.Equal("SingleMain", Scene());
    }

    static GameObject[] Enemies()
    {
        // The Enemy tag also matches objects without EnemyBehaviour, so those are filtered out.
        return GameObject.FindGameObjectsWithTag("Enemy").Where(e => e.GetComponent<EnemyBehaviour>()).ToArray();
    }

    /// <summary>Draws the bow on the left half and releases; returns the arrow that flew.</summary>
    static GameObject Shoot()
    {
        // Each shot waits 1.1 s first, so KillWave spends 1.1 s per enemy.
        Engine.Run(1.1f);
        var arrow = GameManager.instance.ActiveArrow;
        Engine.MousePress(new Vector2(-3f, 0f));
        Engine.Frame();
        Engine.MouseDrag(new Vector2(-4.3f, -0.2f));
        Engine.Frame();
        Engine.MouseRelease(new Vector2(-4.3f, -0.2f));
        Engine.Frame();
        return arrow;
    }

    /// <summary>Shoots each enemy of the wave in the head, then waits for the next wave.</summary>
    static void KillWave()
    {
        foreach (var enemy in Enemies())
        {
            Assert.True(Engine.Contact(Shoot(), enemy.transform.Find("head").gameObject));
        }
        // 2.2 s lets the next wave spawn.
        Engine.Run(2.2f);
    }

    // ---- the campaign as played ----

    [Fact]
    public void MapShowsTownsUpToTheIslandsUnlockedLevelAsPlayable()
    {
        OpenMap("CampaignMapA", "pref Campaign_A_UnlockedLevel 3\npref CampaignUnlockedLevel 12\npref CoinCount 120\npref DiamondCount 7");

        // Map A's own key of 3 decides: towns 1 to 3 are playable and 4 is not, although
        // CampaignUnlockedLevel is 12.
        Assert.True(Playable("Town-1") && Playable("Town-3"));
        Assert.False(Playable("Town-4") || Playable("Town-30"));
        // Sliders and next-town images run one town behind the unlocked level: Slider2 and
        // NextTownImage3 show, Slider3 and NextTownImage4 do not.
        Assert.True(Find("Slider2").activeSelf && Find("NextTownImage3").activeSelf);
        Assert.False(Find("Slider3").activeSelf || Find("NextTownImage4").activeSelf);
        Assert.Equal("120", Find("CoinText").GetComponent<Text>().text);
        Assert.Equal("7", Find("DiamondsText").GetComponent<Text>().text);

        Do("scene CampaignMapC");
        Engine.Run(0.5f);
        // CampaignUnlockedLevel 12 does not reach town 31 on map C.
        Assert.False(Playable("Town-31"));
    }

    [Fact]
    public void PlayingATownSpawnsTheLevelsWavesAndEachKillMovesTheSlider()
    {
        OpenMap("CampaignMapA");
        Do("button Town-1");
        Engine.Frame();
        Assert.Equal("Tutorial", Scene());

        PlayTown("CampaignMapA", 1);
        Assert.True(InventoryController.instance.CampaignMode);
        Assert.Equal(0, InventoryController.instance.CampaignIslandNo);
        // Island A is number 0, and its first town needs 6 kills.
        Assert.Equal(6f, Find("LevelSliderA").GetComponent<Slider>().maxValue);
        Assert.False(Find("LevelSliderB").activeSelf);
        Assert.StartsWith("JointEnemyGreen", Enemies().Single().name);

        KillWave();
        Assert.Equal(1f, Progress("A"));
        Assert.Single(Enemies());
        // Two half bats make one man.
        Do("call GameManager.KillEnemy 0 bat 0.5");
        Engine.Run(1.1f);
        Assert.Equal(1f, Progress("A"));
        Do("call GameManager.KillEnemy 0 bat 0.5");
        Engine.Run(1.1f);
        // Half a bat shows no progress (still 1), and the second half brings it to 2.
        Assert.Equal(2f, Progress("A"));
    }

    [Fact]
    public void VictoryUnlocksTheNextTownAndTheVideoPaysTheCoinsTwice()
    {
        PlayTown("CampaignMapA", 1);
        // Adding coins during the level makes CoinsEarned nonzero, so doubling can be seen.
        Do("call GameManager.CoinAdd 40");
        for (int i = 0; i < 6; i++)
        {
            KillWave();
        }
        Assert.True(Find("CampVictoryScreen").activeSelf);
        Assert.True(GameManager.instance.IsGameOver);
        Engine.Run(3f);
        Assert.Empty(Enemies());
        int coins = Pref("CoinCount");
        int earned = GameManager.instance.CoinsEarned;
        Assert.Contains("" + earned, Find("VictoryText").GetComponent<Text>().text);

        Do("button VictoryX2Coins");
        Engine.Run(1f);

        Assert.Equal("CampaignMapA", Scene());
        // The doubling pays earned once more on top of the count already saved at victory.
        Assert.Equal(coins + earned, Pref("CoinCount"));
        // Passing town 1 unlocks town 2 only.
        Assert.Equal(2, Pref("Campaign_A_UnlockedLevel"));
        Assert.True(Playable("Town-2"));
        Assert.False(Playable("Town-3"));
    }

    [Fact]
    public void LeavingTheHighestLevelSavesItAndItsNextStartResumesOnItsIslandOnly()
    {
        PlayTown("CampaignMapB", 4, "pref CampaignUnlockedLevel 4\npref Campaign_A_UnlockedLevel 4");
        KillWave();
        KillWave();
        Do("key Escape");
        Assert.True(UIMain.instance.CampBack2MapScreen.activeSelf);
        Do("button CampBack2MapNoButton");
        // Declining the back-to-map prompt opened by Escape resumes at once.
        Assert.Equal(1f, Time.timeScale);
        // Declined from the pause screen, the game stays paused until it is resumed.
        Do("button PauseButton\nbutton PauseHomeButton\nbutton CampBack2MapNoButton");
        Assert.Equal(0f, Time.timeScale);
        Do("button PauseButton");
        Assert.Equal(1f, Time.timeScale);
        Do("key Escape\nbutton CampBack2MapYesButton");
        Engine.Run(0.5f);
        Assert.Equal("CampaignMapB", Scene());
        Assert.Equal(4, Pref("StateCampaignLevel"));
        // Two waves killed means a saved score of 2 for level 4.
        Assert.Equal(2, Pref("StateCampaignScore"));

        // Level 4 of another island starts fresh, and its game over leaves the save.
        Do("scene CampaignMapA\nwait 0.5\nbutton Town-4\nwait 1");
        // The same level number on island A starts at 0, since the save belongs to island B.
        Assert.Equal(0f, Progress("A"));
        Do("call GameManager.GameOverScreenShow");
        Assert.Equal(4, Pref("StateCampaignLevel"));

        Do("scene CampaignMapB\nwait 0.5\nbutton Town-4");
        Engine.Run(1f);
        // Back on island B, level 4 resumes at the saved 2.
        Assert.Equal(2f, Progress("B"));

        // A passed town warns that its progress is lost instead.
        PlayTown("CampaignMapB", 2);
        Do("key Escape");
        Assert.True(UIMain.instance.CampFigtAgainProgressLostScreen.activeSelf);
        Assert.False(UIMain.instance.CampBack2MapScreen.activeSelf);
        Do("button ProgressLostYesButton");
        Engine.Run(0.5f);
        Assert.Equal("CampaignMapB", Scene());
    }

    [Fact]
    public void PassedTownOffersFightAgainAndAutoCollectFor25Diamonds()
    {
        OpenMap("CampaignMapB", "pref CampaignUnlockedLevel 5\npref DiamondCount 30");
        Do("button Town-2");
        Assert.True(Find("FightAgainPopup").activeSelf && Find("AutoCollectButton").activeSelf);

        Do("button AutoCollectButton");
        // Auto-collect costs 25 diamonds, leaving 5 of 30.
        Assert.Equal(5, Pref("DiamondCount"));
        Assert.Equal(1, Pref("CampaignAutoCollectLevel2"));
        Assert.True(Find("AutoCollectTick").activeSelf && Find("MagnetImage2").activeSelf);

        Do("button FightAgainNo\nbutton Town-3\nbutton AutoCollectButton");
        Assert.Equal(5, Pref("DiamondCount"));
        // With only 5 diamonds, town 3's auto-collect opens the purchase panel and takes nothing.
        Assert.True(Find("IAPPanel").activeSelf);
        Do("button IAPDone\nbutton FightAgainYes");
        Engine.Frame();
        Assert.Equal("SingleMain", Scene());
        Assert.Equal(3, InventoryController.instance.CampaignLevel);
    }

    [Fact]
    public void TownCoinsPopUpAfterTheIntervalAndAutoCollectedTownsPayOnOpening()
    {
        // Start times far in the past mean each town's interval has elapsed.
        OpenMap("CampaignMapA", "pref Campaign_A_UnlockedLevel 4\npref Campaign_A_Town2StartTime 2020,1,1,0,0,0\n" +
            "pref Campaign_A_Town3StartTime 2020,1,1,0,0,0\npref Campaign_A_AutoCollectLevel3 1");
        Engine.Run(1.5f);

        Assert.True(Find("Coin2").activeSelf);
        // Town 2's coin replaces its slider until collected.
        Assert.False(Find("Slider2").activeSelf);
        Assert.True(Find("Slider1").activeSelf && Find("Slider3").activeSelf);
        Assert.StartsWith(DateTime.Now.Year + ",", EncryptedPlayerPrefs.GetString("Campaign_A_Town1StartTime", ""));
        // Town 3 is auto-collected and pays 100 when the map opens.
        Assert.Contains("100", Find("AutoColCoinsText").GetComponent<Text>().text);

        Do("button AutoColCoinsX2");
        Engine.Run(1f);
        // The X2 button doubles it to 200.
        Assert.Equal(200, Pref("CoinCount"));
        Assert.False(Find("AutoColCoinsPopup").activeSelf);

        Do("button Town-2");
        // Collecting town 2's coin pays 100 more and restarts its timer.
        Assert.Equal(300, Pref("CoinCount"));
        Assert.True(Find("Slider2").activeSelf);
        Assert.False(Find("Coin2").activeSelf);
        Assert.StartsWith(DateTime.Now.Year + ",", EncryptedPlayerPrefs.GetString("Campaign_A_Town2StartTime", ""));

        // Map B counts its auto-collected town past the towns still locked.
        Do("pref CampaignUnlockedLevel 3\npref CampaignTown2StartTime 2020,1,1,0,0,0\npref CampaignAutoCollectLevel2 1");
        Do("scene CampaignMapB\nwait 2\nbutton AutoColCoinsOK");
        Assert.Equal(400, Pref("CoinCount"));
    }

    [Fact]
    public void ChestComesAfter16OnlineHoursAndPaysDiamondsOrCoins()
    {
        var now = DateTime.UtcNow;
        Ntp.NtpServer.SetTime(now);
        // The last reward is 15 online hours ago, under the 16 needed, so no chest.
        EncryptedPlayerPrefs.SetString("LastCampaignRewardTime", now.AddHours(-15).ToLocalTime().ToOADate().ToString());
        OpenMap("CampaignMapB");
        Assert.Null(Find("ClosedChest"));

        // Two more hours make 17, so the next map shows the chest.
        Ntp.NtpServer.SetTime(now.AddHours(2));
        Do("scene CampaignMapC");
        Engine.Run(0.5f);
        Assert.Equal(1, Pref("CRActive"));
        Do("button ClosedChest");
        Engine.Run(3f);

        Assert.Equal(0, Pref("CRActive"));
        // The chest pays either 1 or 2 diamonds or 500 to 1000 coins.
        Assert.True(Pref("DiamondCount") is 1 or 2 || Pref("CoinCount") is >= 500 and <= 1000);
        // The reward time is reset to the new NTP time; 3 decimal places of an OLE date are about
        // 86 s.
        Assert.Equal(now.AddHours(2).ToLocalTime().ToOADate(), double.Parse(EncryptedPlayerPrefs.GetString("LastCampaignRewardTime", "0")), 3);
    }

    [Fact]
    public void RatePopupShowsAtTheRemoteConfigLevelAndLaterClosesIt()
    {
        // The rate popup levels come from remote config: 2, 11 and 16.
        FirebaseRemoteConfig.SetServerValue("rate_screen_show_1_level", 2);
        FirebaseRemoteConfig.SetServerValue("rate_screen_show_2_level", 11);
        FirebaseRemoteConfig.SetServerValue("rate_screen_show_3_level", 16);
        OpenMap("CampaignMapA", "pref Campaign_A_UnlockedLevel 3");
        Assert.True(Find("RatePanel").activeSelf);
        Do("button RateLater");
        Assert.False(Find("RatePanel").activeSelf);

        Do("pref Campaign_A_UnlockedLevel 4\nscene CampaignMapA");
        Engine.Run(0.5f);
        // After Later, unlocking level 4 shows no popup.
        Assert.False(Find("RatePanel").activeSelf);
    }

    [Fact]
    public void DragonLevelSendsTheDragonWhoseFireBurnsAndArrowsKill()
    {
        PlayTown("CampaignMapC", 46, "pref CampaignUnlockedLevel 46");
        Engine.Run(0.5f);
        var fire = Find("Dragon1/fire");
        // Level 46 sends the dragon and no regular enemies.
        Assert.Empty(Enemies());
        for (int i = 0; i < 600 && !fire.activeSelf; i++) Engine.Frame();
        // The flame touches the player near the end of its breath.
        Engine.Run(1.3f);
        Assert.True(Engine.Contact(fire, Find("Player/body1")));
        Engine.Run(0.5f);
        // The burn leaves health somewhere between 1 and 99.
        Assert.InRange(Find("HealthSlider").GetComponent<Slider>().value, 1f, 99f);

        // Up to 20 shots until the dragon's kill fills the slider to 1.
        for (int i = 0; i < 20 && Progress("C") < 1f; i++)
        {
            Engine.Contact(Shoot(), Find("Dragon1/head"));
            Engine.Run(0.1f);
        }
        Engine.Run(1f);
        Assert.Equal(1f, Progress("C"));
    }

    // ---- rules and error paths ----

    [Fact]
    public void EachIslandWritesItsOwnKeyAndAReplayUnlocksNothing()
    {
        PlayTown("CampaignMapA", 2, "pref Campaign_A_UnlockedLevel 5\npref CampaignUnlockedLevel 7");
        Do("call CampaignAManager.LevelPassed");
        Engine.Frame();
        Assert.Equal("CampaignMapA", Scene());
        // Replaying town 2 with 5 unlocked leaves map A at 5.
        Assert.Equal(5, Pref("Campaign_A_UnlockedLevel"));

        Do("scene CampaignMapB");
        Engine.Run(0.5f);
        Do("button Town-7");
        Engine.Run(0.5f);
        Do("call CampaignBManager.LevelPassed");
        Engine.Run(0.5f);
        Assert.Equal("CampaignMapB", Scene());
        // Passing B's town 7 raises CampaignUnlockedLevel to 8 and leaves map A's key at 5.
        Assert.Equal(8, Pref("CampaignUnlockedLevel"));
        Assert.Equal(5, Pref("Campaign_A_UnlockedLevel"));
        Assert.True(Playable("Town-8"));
    }

    [Fact]
    public void AWaveNeverHoldsMoreEnemiesThanTheKillsStillMissing()
    {
        // The save restores level 16 on island 0 with 20 kills.
        PlayTown("CampaignMapA", 16, "pref Campaign_A_UnlockedLevel 16\npref StateCampaignLevel 16\npref StateCampaignIsland 0\npref StateCampaignScore 20");
        Engine.Run(3f);
        Assert.Equal(20f, Progress("A"));
        // With 20 kills restored, the wave holds a single enemy, which the test name ties to the
        // kills still missing.
        Assert.Single(Enemies());
    }
}
