/*
 * Checks start-up. The splash screen hands over to the main menu after about three seconds, with
 * sign-in started and the managers kept, and a first run begins with the Standard set, whose
 * purchases survive a restart.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void SplashSignsInAndLoadsTheMainMenuKeepingTheManagers()
    {
        var managers = GameObject.Find("Managers");
        Assert.Equal("SplashScreen", SceneManager.GetActiveScene().name);
        // At 2.9 s the splash is still up and sign-in has not begun; 0.2 s more crosses the
        // switch.
        Engine.Run(2.9f);
        Assert.Equal(GPGSController.GPGSStatus.nope, GPGSController.instance.status);

        Engine.Run(0.2f);

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(GPGSController.GPGSStatus.signIn, GPGSController.instance.status);
        // Unity's bool conversion on the object found before the load shows it was not destroyed
        // by the scene change.
        Assert.True(managers);
        Assert.Null(GameObject.Find("SplashScript"));
    }

    [Fact]
    public void FirstStartOwnsTheStandardSetAndABoughtBowSurvivesARestart()
    {
        Engine.Frame();
        var inventory = InventoryController.instance;
        Assert.Equal(CharacterType.Standard, inventory.CurrentCharacter);
        Assert.Equal(BowType.Standard, inventory.CurrentBow);
        Assert.Equal(HelmetType.Standard, inventory.CurrentHelmet);
        Assert.Equal(ArmorType.Standard, inventory.CurrentArmor);
        Assert.Equal(ArrowType.Standard, inventory.CurrentArrow);
        Assert.Equal(ShieldType.Standard, inventory.CurrentShield);

        // The bow is passed by number, and 3 reads back as Bow3.
        Do("call InventoryController.BowBought 3");
        Restart();
        Engine.Frame();

        Assert.Equal(BowType.Bow3, InventoryController.instance.CurrentBow);
        Assert.Contains(BowType.Bow3, InventoryController.instance.OwnedBows);
    }
}
