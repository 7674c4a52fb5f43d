using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    static readonly DateTime Day = new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc);

    static int Pref(string key) => EncryptedPlayerPrefs.GetInt(key, 0);
    static bool Active(string path) => Host.Find(path).activeInHierarchy;
    static string Text(string path) => Host.Find(path).GetComponent<Text>().text;
    static InventoryController Inventory => InventoryController.instance;

    /// <summary>The managers start, then the scene opens over these host commands (prefs, inventory calls).</summary>
    void Open(string scene, string setup = "")
    {
        Engine.Frame();
        Do(setup + "\nscene " + scene + "\nwait 0.1");
    }

    void MainMenuOn(DateTime utc)
    {
        Ntp.NtpServer.SetTime(utc);
        Open("MainMenu");
    }

    [Fact]
    public void ProfileShowsStatisticsEquipsAndManagesItemSlots()
    {
        Open("Profile", "pref CoinsSpent 12345\npref HoursPlayed 3661\npref SingleMaxKillStreak 7\npref SingleTotalKills 7\npref SingleTotalDeaths 3\n" +
             "pref CoinCount 10000\npref DiamondCount 40\ncall InventoryController.CharacterBought Janissary\ncall InventoryController.BowBought Bow3\n" +
             "call InventoryController.ItemBought RedHerring\ncall InventoryController.ItemBought Glue");
        Assert.Equal("Coins spent: 12345", Text("CoinsSpentText"));
        Assert.Equal("Hours played: 01:01:01", Text("HoursPlayedText"));
        Assert.Equal("Best kill streak: 7", Text("SingleMaxKillText"));
        Assert.Equal("Total kills: 7", Text("SingleTotalKillText"));
        Assert.Equal("Total deaths: 3", Text("SingleTotalDeathsText"));
        Assert.Equal("Success rate: 70%", Text("SingleKillDeathRatioText"));

        Do("button GearTabCharacter\nbutton PickCharacter1");
        Assert.Equal(BowType.Janissary, Inventory.CurrentBow);
        Do("button GearTabBow\nbutton PickBow3");
        Assert.Equal(CharacterType.Standard, Inventory.CurrentCharacter);
        Assert.Equal(BowType.Bow3, Inventory.CurrentBow);

        Assert.Equal(new[] { ItemType.Glue }, Inventory.CurrentItems);
        Do("button AddItemSlot1");
        Assert.Equal(2, Pref("ActiveItemsCount"));
        Assert.Equal(0, Pref("CoinCount"));
        Assert.Equal(new[] { ItemType.Glue, ItemType.RedHerring }, Inventory.CurrentItems);
        Do("button ItemSlot0");
        Assert.Equal(new[] { ItemType.RedHerring }, Inventory.CurrentItems);
        Do("button OwnedItem12");
        Assert.Equal(new[] { ItemType.RedHerring, ItemType.Glue }, Inventory.CurrentItems);

        Do("button AddItemSlot2");
        Assert.Equal("40", Text("Diamonds4CoinsPopup/Button/Text"));
        Do("button Diamonds4CoinsPopup/Button");
        Assert.Equal(3, Pref("ActiveItemsCount"));
        Assert.Equal(0, Pref("DiamondCount"));
        Assert.False(Active("Diamonds4CoinsPopup"));
    }

    [Fact]
    public void ProfileSlotsStopAtSixAndTooFewDiamondsForASlotOpenTheStore()
    {
        Open("Profile", "pref ActiveItemsCount 6\npref CoinCount 10000");
        Do("call UIProfile.ItemPlaceAdd 10000");
        Assert.Equal(6, Pref("ActiveItemsCount"));
        Assert.Equal(10000, Pref("CoinCount"));

        Do("pref ActiveItemsCount 2\npref CoinCount 0\ncall UIProfile.ItemPlaceAdd 10000\nbutton Diamonds4CoinsPopup/Button");
        Assert.True(Active("IAPPanel"));
        Assert.Equal(2, Pref("ActiveItemsCount"));
    }
}
