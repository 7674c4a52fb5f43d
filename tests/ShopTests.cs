/*
 * Drives the shop, the profile and the main-menu daily reward through scripted host commands, then
 * checks coins, diamonds, owned and worn gear, saved prefs and visible UI. Each test opens a scene
 * with Open, which first runs a frame so the managers exist and then runs the setup commands ahead
 * of the scene command, so prefs and bought items are in place when the scene starts. Restart
 * followed by a frame reloads the managers from saved prefs, which is how the tests check that
 * state persists. The daily-reward tests set the time-server clock with MainMenuOn before the menu
 * opens.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    /// <summary>
    /// A fixed UTC moment handed to the time server; the daily-reward tests step from it by hours
    /// and days.
    /// </summary>
    static readonly DateTime Day = new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Reads through EncryptedPlayerPrefs, so values are checked as the game stores them; a missing
    /// key reads 0.
    /// </summary>
    static int Pref(string key) => EncryptedPlayerPrefs.GetInt(key, 0);
    /// <summary>
    /// activeInHierarchy is false for anything under a closed tab or hidden parent, so where only
    /// an object's own flag matters the tests use activeSelf instead.
    /// </summary>
    static bool Active(string path) => Host.Find(path).activeInHierarchy;
    static string Text(string path) => Host.Find(path).GetComponent<Text>().text;
    static InventoryController Inventory => InventoryController.instance;

    /// <summary>The managers start, then the scene opens over these host commands (prefs, inventory calls).</summary>
    void Open(string scene, string setup = "")
    {
        // The frame runs before anything else so the setup acts on live managers. Setup is joined
        // in front of the scene command, so an empty setup only leaves a leading newline. The 0.1
        // s wait lets the scene's first frames run.
        Engine.Frame();
        Do(setup + "\nscene " + scene + "\nwait 0.1");
    }

    void MainMenuOn(DateTime utc)
    {
        // The clock is set before Open so the menu sees this time from its first frame.
        Ntp.NtpServer.SetTime(utc);
        Open("MainMenu");
        // The own ad, when its promo has loaded in time, comes first; closing it leads to the daily reward.
        Do("wait 2.5");
        // The null-conditional treats a missing ad button the same as one that is not shown.
        if (Host.Find("OwnAdHomeButton")?.activeInHierarchy == true) Do("button OwnAdHomeButton");
    }

    [Fact]
    public void BuyInEveryCategoryPaysOwnsEquipsTicksAndSaves()
    {
        // A million coins and 2000 diamonds cover every purchase, so no exchange popup or store
        // ever opens.
        Open("Shop", "pref CoinCount 1000000\npref DiamondCount 2000");
        // Buying the character also equips its matching bow, armor and helmet, and its hidden
        // EquipText marks it as worn.
        Do("button BuyCharacter1");
        Assert.Equal(CharacterType.Janissary, Inventory.CurrentCharacter);
        Assert.Equal(BowType.Janissary, Inventory.CurrentBow);
        Assert.Equal(ArmorType.Janissary, Inventory.CurrentArmor);
        Assert.Equal(HelmetType.Janissary, Inventory.CurrentHelmet);
        Assert.False(Active("EquipCharacter1/EquipText"));

        Do("button TabBow\nbutton BuyBow1\nbutton TabHelmet\nbutton BuyHelmet1\nbutton TabArmor\nbutton BuyArmor1\n" +
           "button TabArrow\nbutton BuyArrow1\nbutton TabShield\nbutton BuyShield1\nbutton TabItem\nbutton BuyItem8");

        // Five coin prices come off: 1000000 - 3 × 1000 - 2 × 150000 = 697000, and CoinsSpent adds
        // up the same 303000.
        Assert.Equal(1000000 - 1000 - 1000 - 1000 - 150000 - 150000, Pref("CoinCount"));
        Assert.Equal(303000, Pref("CoinsSpent"));
        // Two purchases are paid in diamonds, 1000 and 99, which leaves 901; diamondsText shows
        // the same number.
        Assert.Equal(2000 - 1000 - 99, Pref("DiamondCount"));
        Assert.Equal("901", Text("diamondsText"));
        // A bought item offers only its Equip button, and with EquipText hidden it reads as in
        // use; no Buy or Try button remains.
        Assert.True(Active("EquipItem8") && !Active("BuyItem8") && !Active("TryItem8") && !Active("EquipItem8/EquipText"));
        // After the reload the character reads Standard because the later gear purchases took it
        // off. Each category keeps its last bought piece, and Janissary stays owned.
        Restart();
        Engine.Frame();
        Assert.Equal(CharacterType.Standard, Inventory.CurrentCharacter);
        Assert.Equal(new object[] { BowType.Bow1, HelmetType.Helmet1, ArmorType.Armor1, ArrowType.Flamed, ShieldType.Long },
            new object[] { Inventory.CurrentBow, Inventory.CurrentHelmet, Inventory.CurrentArmor, Inventory.CurrentArrow, Inventory.CurrentShield });
        Assert.Equal(new[] { ItemType.RedHerring }, Inventory.CurrentItems);
        Assert.Contains(CharacterType.Janissary, Inventory.OwnedCharacters);
    }

    [Fact]
    public void ShortOfCoinsPaysDiamondsAtOnePer250AndShortOfDiamondsOpensTheStoreThatSellsOnlyWhenPaid()
    {
        // 9999 coins is short of Bow3's price, while 50 diamonds is enough to cover it.
        Open("Shop", "pref CoinCount 9999\npref DiamondCount 50");
        Do("button TabBow\nbutton BuyBow3");
        Assert.True(Active("Diamonds4CoinsPopup"));
        // The popup quotes the price in diamonds. Coins stay at 9999 afterwards, so the 40
        // diamonds pay the whole price and not just the shortfall.
        Assert.Equal("40", Text("Diamonds4CoinsPopup/Button/Text"));

        Do("button Diamonds4CoinsPopup/Button");

        Assert.False(Active("Diamonds4CoinsPopup"));
        Assert.Equal(10, Pref("DiamondCount"));
        Assert.Equal(9999, Pref("CoinCount"));
        // The bow bought through the popup is equipped straight away.
        Assert.Equal(BowType.Bow3, Inventory.CurrentBow);
        Assert.True(Active("EquipBow3") && !Active("EquipBow3/EquipText"));
        // With 10 diamonds left Bogatyr cannot be paid, so the store panel opens instead and
        // nothing is charged.
        Do("button TabCharacter\nbutton BuyCharacter2");
        Assert.True(Active("IAPPanel"));
        Assert.DoesNotContain(CharacterType.Bogatyr, Inventory.OwnedCharacters);
        Assert.Equal(10, Pref("DiamondCount"));

        // While StorePays is false the purchase never completes and no diamonds arrive. Once it is
        // true the same button adds 90 (10 + 90 = 100), and the panel's own counter follows.
        Do("button IAPPanel/Buy90Button\nwait 0.1");
        Assert.Equal(10, Pref("DiamondCount"));
        UnityEngine.Purchasing.UnityPurchasing.StorePays = true;
        Do("button IAPPanel/Buy90Button\nwait 0.1");
        Assert.Equal(100, Pref("DiamondCount"));
        Assert.Equal("100", Text("IAPPanel/DiamondText"));
        Do("button IAPDone");
        Assert.False(Active("IAPPanel"));
    }

    [Fact]
    public void EquippingGearTakesTheCharacterOffAndACharacterBringsItsGear()
    {
        // Janissary is bought last, so it is worn with its own helmet and bow while Helmet2 is
        // only owned.
        Open("Shop", "call InventoryController.HelmetBought Helmet2\ncall InventoryController.CharacterBought Janissary");
        Assert.False(Active("EquipCharacter1/EquipText"));

        Do("button TabHelmet\nbutton EquipHelmet2");

        // Equipping a single piece drops the character to Standard and its bow back to the
        // Standard bow; the indices are saved as character 0 and helmet 2.
        Assert.Equal(CharacterType.Standard, Inventory.CurrentCharacter);
        Assert.Equal(HelmetType.Helmet2, Inventory.CurrentHelmet);
        Assert.Equal(BowType.Standard, Inventory.CurrentBow);
        Assert.Equal(0, Pref("CurrentCharacter"));
        Assert.Equal(2, Pref("CurrentHelmet"));
        Assert.False(Active("EquipHelmet2/EquipText"));
        // activeSelf is used because the character tab is closed and activeInHierarchy would be
        // false anyway; the Equip label comes back for the character that is no longer worn.
        Assert.True(Host.Find("EquipCharacter1/EquipText").activeSelf);

        Do("button TabCharacter\nbutton EquipCharacter1");

        // Equipping the character again puts its whole set back over Helmet2.
        Assert.Equal(CharacterType.Janissary, Inventory.CurrentCharacter);
        Assert.Equal(HelmetType.Janissary, Inventory.CurrentHelmet);
        Assert.Equal(BowType.Janissary, Inventory.CurrentBow);
        Assert.True(Host.Find("EquipHelmet2/EquipText").activeSelf);
    }

    [Fact]
    public void TheChukonuIsRentedForTwoHoursAndHandedBackAtExpiry()
    {
        // Bow2 is owned beforehand so the test can see which bow the rental hands back.
        Open("Shop", "call InventoryController.BowBought Bow2\npref DiamondCount 45");
        // The rental costs 40 diamonds (45 → 5). Its countdown starts at two hours, so 0.1 s later
        // it reads 01:59:5x.
        Do("button TabBow\nbutton BuyBow8\nwait 0.1");
        Assert.Equal(BowType.Chukonu, Inventory.CurrentBow);
        Assert.Equal(5, Pref("DiamondCount"));
        Assert.StartsWith("Time left: \n01:59:5", Text("chukonuText"));

        // The start is moved 2 h 1 s into the past in local time and written as year, month, day,
        // hour, minute and second, so the next check finds the rental over.
        var start = DateTime.Now.AddHours(-2).AddSeconds(-1);
        Do($"pref ChukonuStartTime {start.Year},{start.Month},{start.Day},{start.Hour},{start.Minute},{start.Second}\nwait 0.1");

        // The expired Chukonu leaves the owned bows and its pref is zeroed. The earlier bow, Bow2,
        // is worn again, and the shop offers the Chukonu for sale once more.
        Assert.DoesNotContain(BowType.Chukonu, Inventory.OwnedBows);
        Assert.Equal(0, Pref("Chukonu"));
        Assert.Equal(BowType.Bow2, Inventory.CurrentBow);
        Assert.Equal("Rental expired", Text("chukonuText"));
        Assert.True(Active("BuyBow8") && !Active("EquipBow8"));
    }

    [Fact]
    public void SpecialOffersShowBadgesAndCountsChargeTheReducedPriceAndHideWhenWithdrawn()
    {
        // Each offer names an item, a price factor and an end time. Two helmets, one bow and one
        // armor carry offers; no character does.
        GameOfWhales.AddOffer(new SpecialOffer("o1", "Helmet3", 0.5f, 1f, DateTime.UtcNow.AddHours(3)));
        GameOfWhales.AddOffer(new SpecialOffer("o2", "Helmet5", 0.8f, 1f, DateTime.UtcNow.AddHours(3)));
        GameOfWhales.AddOffer(new SpecialOffer("o3", "Bow2", 0.5f, 1f, DateTime.UtcNow.AddHours(1)));
        GameOfWhales.AddOffer(new SpecialOffer("o4", "Armor3", 0.5f, 1f, DateTime.UtcNow.AddHours(27)));
        Open("Shop", "pref CoinCount 6000");
        // The tab badges count offers per category: 2 for helmets and 1 for bows, while the
        // character badge stays hidden.
        Assert.Equal("2", Text("helmetIndicatorText"));
        Assert.Equal("1", Text("bowIndicatorText"));
        Assert.False(Active("charIndicator"));

        Do("button TabHelmet");
        Assert.True(Active("Helmet3/SpecialOffer"));
        // Helmet3's reduced price shows as 5000, and its timer starts just under three hours.
        Assert.Equal("5000", Text("Helmet3/SpecialOffer/AmountText"));
        Assert.StartsWith("02:5", Text("Helmet3/SpecialOffer/TimerText"));
        Assert.False(Active("Helmet2/SpecialOffer"));

        // A withdrawn offer disappears and the badge drops to 1 after a single frame, without
        // reopening the shop.
        GameOfWhales.WithdrawOffer("Helmet5");
        Engine.Frame();
        Assert.False(Active("Helmet5/SpecialOffer"));
        Assert.Equal("1", Text("helmetIndicatorText"));

        // The reduced price is what gets charged: 6000 - 5000 = 1000.
        Do("button BuyHelmet3");
        Assert.Equal(1000, Pref("CoinCount"));
        Assert.Equal(HelmetType.Helmet3, Inventory.CurrentHelmet);

        // An offer more than a day away counts its hours past 24.
        Do("button TabArmor");
        Assert.StartsWith("26:5", Text("Armor3/SpecialOffer/TimerText"));
    }

    [Fact]
    public void TryRecordsTheItemAndTabAndLoadsTraining()
    {
        // Owning Bow2 shows that trying a helmet does not carry the worn bow into the trial.
        Open("Shop", "call InventoryController.BowBought Bow2");
        Do("button TabHelmet\nbutton TryHelmet4");

        // Try switches to Training at once and stores the helmet as TryHelmet. TryBow stays
        // Standard, the helmet tab is recorded as category 2 for the way back, and the worn bow is
        // untouched.
        Assert.Equal("Training", SceneManager.GetActiveScene().name);
        Assert.Equal(HelmetType.Helmet4, Inventory.TryHelmet);
        Assert.Equal(BowType.Standard, Inventory.TryBow);
        Assert.Equal(2, Inventory.ShopReturnCategory);
        Assert.Equal(BowType.Bow2, Inventory.CurrentBow);
    }

    [Fact]
    public void ProfileShowsStatisticsEquipsAndManagesItemSlots()
    {
        // Setup seeds the statistics prefs and owns Janissary, Bow3 and two items, with Glue
        // bought last.
        Open("Profile", "pref CoinsSpent 12345\npref HoursPlayed 3661\npref SingleMaxKillStreak 7\npref SingleTotalKills 7\npref SingleTotalDeaths 3\n" +
             "pref CoinCount 10000\npref DiamondCount 40\ncall InventoryController.CharacterBought Janissary\ncall InventoryController.BowBought Bow3\n" +
             "call InventoryController.ItemBought RedHerring\ncall InventoryController.ItemBought Glue");
        Assert.Equal("Coins spent: 12345", Text("CoinsSpentText"));
        // 3661 seconds is 1 h 1 min 1 s, shown as 01:01:01.
        Assert.Equal("Hours played: 01:01:01", Text("HoursPlayedText"));
        Assert.Equal("Best kill streak: 7", Text("SingleMaxKillText"));
        Assert.Equal("Total kills: 7", Text("SingleTotalKillText"));
        Assert.Equal("Total deaths: 3", Text("SingleTotalDeathsText"));
        // 7 kills and 3 deaths give 7 / (7 + 3) = 70%.
        Assert.Equal("Success rate: 70%", Text("SingleKillDeathRatioText"));

        // Picking gear in the profile follows the shop's rules: a character brings its own bow,
        // and a bow takes the character off.
        Do("button GearTabCharacter\nbutton PickCharacter1");
        Assert.Equal(BowType.Janissary, Inventory.CurrentBow);
        Do("button GearTabBow\nbutton PickBow3");
        Assert.Equal(CharacterType.Standard, Inventory.CurrentCharacter);
        Assert.Equal(BowType.Bow3, Inventory.CurrentBow);

        // With one slot, the last bought item, Glue, is the only item in use.
        Assert.Equal(new[] { ItemType.Glue }, Inventory.CurrentItems);
        // The second slot costs 10000 coins (10000 → 0) and is filled with the other owned item,
        // RedHerring.
        Do("button AddItemSlot1");
        Assert.Equal(2, Pref("ActiveItemsCount"));
        Assert.Equal(0, Pref("CoinCount"));
        Assert.Equal(new[] { ItemType.Glue, ItemType.RedHerring }, Inventory.CurrentItems);
        // Tapping a slot empties it, and picking an owned item puts it into the free slot at the
        // end of the list.
        Do("button ItemSlot0");
        Assert.Equal(new[] { ItemType.RedHerring }, Inventory.CurrentItems);
        Do("button OwnedItem12");
        Assert.Equal(new[] { ItemType.RedHerring, ItemType.Glue }, Inventory.CurrentItems);

        // With no coins left, the third slot goes through the diamond popup at 40 diamonds, which
        // uses all 40.
        Do("button AddItemSlot2");
        Assert.Equal("40", Text("Diamonds4CoinsPopup/Button/Text"));
        Do("button Diamonds4CoinsPopup/Button");
        Assert.Equal(3, Pref("ActiveItemsCount"));
        Assert.Equal(0, Pref("DiamondCount"));
        Assert.False(Active("Diamonds4CoinsPopup"));
    }

    [Fact]
    public void DailyRewardContinuesTheStreakOnTheNextDayAndRestartsAfterAGap()
    {
        // Day 1 of the streak. The popup lists each day's coins and diamonds: 1000/2, then 2000/3.
        MainMenuOn(Day);
        Assert.True(Active("DailyRewardPopup"));
        Assert.Equal("DAY 1", Text("dayTexts0"));
        Assert.Equal(new[] { "1000", "2", "2000", "3" }, new[] { Text("coinRewardTexts0"), Text("diamondRewardTexts0"), Text("coinRewardTexts1"), Text("diamondRewardTexts1") });
        Do("button CollectButton\nwait 2.5");
        Assert.False(Active("DailyRewardPopup"));
        Assert.Equal(1000, Pref("CoinCount"));
        Assert.Equal(2, Pref("DiamondCount"));

        Restart();
        // Five hours later is still the same day, so no popup appears.
        MainMenuOn(Day.AddHours(5));
        Assert.False(Active("DailyRewardPopup"));

        Restart();
        // The next day continues the streak. Day 2 pays 2000 coins and 3 diamonds: 1000 + 2000 =
        // 3000 and 2 + 3 = 5.
        MainMenuOn(Day.AddDays(1));
        Assert.Equal("2000", Text("coinRewardTexts0"));
        Do("button CollectButton\nwait 2.5");
        Assert.Equal(3000, Pref("CoinCount"));
        Assert.Equal(5, Pref("DiamondCount"));

        Restart();
        // After a three-day gap the streak restarts at day 1. DR_LastRewardDay already reads 1
        // while the popup is open, before anything is collected.
        MainMenuOn(Day.AddDays(4));
        Assert.True(Active("DailyRewardPopup"));
        Assert.Equal("1000", Text("coinRewardTexts0"));
        Assert.Equal(1, Pref("DR_LastRewardDay"));
    }

    // ---- rules and error paths ----

    [Fact]
    public void DoubledDailyRewardIsPaidOnceEvenWhenTheVideoClosesBeforeItsReward()
    {
        MainMenuOn(Day);
        // Set before X2Button so the rewarded video closes before its reward callback.
        IronSource.NextVideoClosesBeforeReward = true;
        // The explicit ButtonGiveDailyReward after the video tries to pay the reward a second
        // time.
        Do("button X2Button\nwait 3\ncall DailyRewardController.ButtonGiveDailyReward\nwait 2.5");

        // One video is shown and the day 1 reward is paid doubled, once: 2 × 1000 coins and 2 × 2
        // diamonds.
        Assert.Equal(1, IronSource.RewardedVideosShown);
        Assert.Equal(2000, Pref("CoinCount"));
        Assert.Equal(4, Pref("DiamondCount"));
        Assert.False(Active("DailyRewardPopup"));
    }

    [Fact]
    public void StreakRewardsStopGrowingAtTheirCapsAndNoTimeServerSkipsThePopup()
    {
        // Written before the menu opens: yesterday's day of year and day 19, so this visit counts
        // as day 20 of the streak.
        Do($"pref DR_LastDOY {Day.DayOfYear - 1}\npref DR_LastRewardDay 19");
        MainMenuOn(Day);
        // Day 20 shows 15000 coins and 8 diamonds, the caps the test name refers to.
        Assert.Equal(new[] { "15000", "8" }, new[] { Text("coinRewardTexts0"), Text("diamondRewardTexts0") });

        Restart();
        // A frame first so TimeManager.instance exists; its private ntpServer field is then
        // overwritten through reflection before the menu opens.
        Engine.Frame();
        // An address where no time server answers.
        typeof(TimeManager).GetField("ntpServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(TimeManager.instance, "127.0.1.1");
        Open("MainMenu");
        // With no server time the popup is skipped and DailyRewardShow stays true.
        // DR_LastRewardDay keeps the 20 written when the previous run showed day 20.
        Assert.False(Active("DailyRewardPopup"));
        Assert.True(Inventory.DailyRewardShow);
        Assert.Equal(20, Pref("DR_LastRewardDay"));
    }

    [Fact]
    public void AnExpiredChukonuThatIsNotEquippedLeavesTheChosenBow()
    {
        // Three hours ago is past the two-hour rental.
        var start = DateTime.Now.AddHours(-3);
        // The Chukonu is owned but the Standard bow is worn, so expiry has nothing to hand back.
        Open("Shop", $"call InventoryController.BowBought Chukonu\ncall InventoryController.BowBought Bow1\ncall InventoryController.SetCurrentBow Standard\n" +
                     $"pref ChukonuStartTime {start.Year},{start.Month},{start.Day},{start.Hour},{start.Minute},{start.Second}");

        Assert.DoesNotContain(BowType.Chukonu, Inventory.OwnedBows);
        Assert.Equal(BowType.Standard, Inventory.CurrentBow);
    }

    [Fact]
    public void TheChukonuKeepsTheCharacterAndOwnedItemsAreNotSoldTwice()
    {
        var now = DateTime.Now;
        // A rental started now is still running; Janissary is worn and 5000 coins are available.
        Open("Shop", "call InventoryController.CharacterBought Janissary\ncall InventoryController.BowBought Chukonu\npref CoinCount 5000\n" +
                     $"pref ChukonuStartTime {now.Year},{now.Month},{now.Day},{now.Hour},{now.Minute},{now.Second}");
        // The two Buy calls repeat purchases of things already owned, bow 8 and character 1.
        Do("button TabBow\nbutton EquipBow8\ncall UIShop.ButtonBuyBow 8\ncall UIShop.ButtonBuyCharacter 1");

        // Unlike other bows, equipping the Chukonu keeps the character. The repeated buys charge
        // nothing and open no popup.
        Assert.Equal(CharacterType.Janissary, Inventory.CurrentCharacter);
        Assert.Equal(BowType.Chukonu, Inventory.CurrentBow);
        Assert.False(Host.Find("EquipCharacter1/EquipText").activeSelf);
        Assert.Equal(5000, Pref("CoinCount"));
        Assert.False(Active("Diamonds4CoinsPopup") || Active("IAPPanel"));
    }

    [Fact]
    public void ProfileSlotsStopAtSixAndTooFewDiamondsForASlotOpenTheStore()
    {
        // Six slots is the ceiling, so adding one changes neither the count nor the coins.
        Open("Profile", "pref ActiveItemsCount 6\npref CoinCount 10000");
        Do("call UIProfile.ItemPlaceAdd 10000");
        Assert.Equal(6, Pref("ActiveItemsCount"));
        Assert.Equal(10000, Pref("CoinCount"));

        // With 2 slots, no coins and DiamondCount unset, the popup's button cannot pay and opens
        // the store instead; the slot count stays at 2.
        Do("pref ActiveItemsCount 2\npref CoinCount 0\ncall UIProfile.ItemPlaceAdd 10000\nbutton Diamonds4CoinsPopup/Button");
        Assert.True(Active("IAPPanel"));
        Assert.Equal(2, Pref("ActiveItemsCount"));
    }
}
