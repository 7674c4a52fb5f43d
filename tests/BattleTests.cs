/*
 * Plays the endless battle through the test host: each test passes the splash, writes saved
 * values, loads SingleMain, then feeds mouse, touch, key and button input through Engine and Do.
 * It advances simulated time with Engine.Run and Engine.Frame between steps and checks GameManager
 * state, UI text and EncryptedPlayerPrefs values. Private fields such as score and playerHealth
 * are read by reflection. The helpers build on each other: Shoot returns the arrow that was nocked
 * before the drag, EnemyArrow waits for an enemy arrow in flight, HitPlayer forces that arrow's
 * contact with a player part, and Die turns a head hit into the continue screen.
 */
using System;
using System.Linq;
using System.Reflection;
using Firebase.RemoteConfig;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The endless battle in SingleMain, played from the main menu.</summary>
public class BattleTests : GameTest
{
    static GameManager Gm => GameManager.instance;
    static GameObject Find(string path) => Host.Find(path);
    static int Pref(string key) => EncryptedPlayerPrefs.GetInt(key, 0);
    /// <summary>
    /// Reads a non-public instance field declared on the object's runtime type; GetField returns
    /// null for an unknown name, so the GetValue call then throws NullReferenceException, and a
    /// wrong T throws InvalidCastException.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    /// <summary>
    /// The int cast truncates, so a slider at 49.9 reads as 49.
    /// </summary>
    static int Health => (int)Find("HealthSlider").GetComponent<Slider>().value;
    /// <summary>
    /// score is held as an ObscuredInt, read by reflection and turned into an int by that type's
    /// implicit conversion.
    /// </summary>
    static int Score => Field<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>(Gm, "score");
    /// <summary>
    /// First throws when no enemy is alive, so callers need a wave up.
    /// </summary>
    static EnemyBehaviour Enemy => UnityEngine.Object.FindObjectsOfType<EnemyBehaviour>().First();

    /// <summary>From the splash to the main menu, then into the endless game; the first wave is up.</summary>
    void Play(string setup = "")
    {
        // Passing the splash first means the setup prefs are written before SingleMain loads and
        // reads them.
        Engine.Run(3.2f);
        Do(setup);
        Do("scene SingleMain");
        // A tenth of a second is enough for the first wave to spawn.
        Engine.Run(0.1f);
    }

    /// <summary>Press on the left half, drag and release; returns the arrow that flew.</summary>
    static GameObject Shoot(float drag = 1.3f)
    {
        // Taken before the press because a new arrow is nocked right after release, as the first
        // test asserts.
        var arrow = Gm.ActiveArrow;
        Engine.MousePress(new Vector2(-3f, 0f));
        Engine.Frame();
        Engine.MouseDrag(new Vector2(-3f - drag, -0.2f));
        Engine.Frame();
        Engine.MouseRelease(new Vector2(-3f - drag, -0.2f));
        // Two frames so the released arrow is already flying when the caller checks or forces
        // contact.
        Engine.Frame(2);
        return arrow;
    }

    /// <summary>Waits for an enemy arrow in flight (each enemy shoots within 1 to 4 s).</summary>
    static GameObject EnemyArrow()
    {
        // Gives up after 600 frames with an exception rather than looping forever.
        for (int i = 0; i < 600; i++)
        {
            // A thrown arrow that is kinematic has already stopped, as one blocked by the shield
            // does, and a nocked arrow is not thrown, so only a flying one is taken.
            var a = UnityEngine.Object.FindObjectsOfType<EnemyArrowMovement>().FirstOrDefault(e => e.isThrown && !e.GetComponent<Rigidbody2D>().isKinematic);
            if (a) return a.gameObject;
            Engine.Frame();
        }
        throw new Exception("no enemy arrow");
    }

    /// <summary>
    /// Contact must report a hit, otherwise the test fails here rather than later on health.
    /// </summary>
    static void HitPlayer(string part) => Assert.True(Engine.Contact(EnemyArrow(), Find("Player/" + part)));

    /// <summary>A head shot: dead unless something saves the player; the continue screen comes 2 s later.</summary>
    static void Die()
    {
        HitPlayer("head");
        // The continue screen is expected 2 s after death, so 2.1 s covers it.
        Engine.Run(2.1f);
        Assert.True(Find("ContinueScreen").activeSelf);
    }

    [Fact]
    public void DragPullsTheBowAndTheArrowFliesAtTheDragSpeed()
    {
        Play();
        Engine.Run(1.1f);
        var arrow = Gm.ActiveArrow;
        Engine.MousePress(new Vector2(-3f, 0f));
        Engine.Frame();
        Engine.MouseDrag(new Vector2(-4.2f, -0.5f));
        Engine.Frame();
        // While the string is pulled the bow shows PlayerBow3, and after release it is back to
        // PlayerBow.
        Assert.Equal("PlayerBow3(Clone)", Gm.Bow.name);
        Engine.MouseRelease(new Vector2(-4.2f, -0.5f));
        Engine.Frame();

        Assert.True(arrow.GetComponent<ArrowMovement>().isThrown);
        // With precision 0 xUnit rounds both values to whole numbers, so a magnitude of 25.6 still
        // passes as 26.
        Assert.Equal(26f, arrow.GetComponent<Rigidbody2D>().velocity.magnitude, 0);
        Assert.Equal("PlayerBow(Clone)", Gm.Bow.name);
        Engine.Frame();
        Assert.NotEqual(arrow, Gm.ActiveArrow);

        Engine.Run(1.1f);
        var second = Shoot(3f);
        Assert.Equal("PlayerBow(Clone)", Gm.Bow.name);
        // A longer drag (3 instead of 1.2 to the left) gives 30 instead of 26.
        Assert.Equal(30f, second.GetComponent<Rigidbody2D>().velocity.magnitude, 0);

        // Force touch where the device reports pressure: the pull's pressure sets the speed. Each
        // redrawn path takes its lines' material copies with it.
        Engine.TouchPressureSupported = true;
        // Do takes one command per line; the scene is reloaded so the force-touch pref and the
        // bought bow take effect.
        Do("pref FTOn 1\ncall InventoryController.BowBought 3\nscene SingleMain");
        Engine.Run(1.1f);
        var pressed = Gm.ActiveArrow;
        Do("touch Began -3 0");
        // The move uses the same end point as the first mouse drag, which gave 26; the 25 expected
        // at release shows that pressure, not drag length, sets the speed here.
        Engine.Touch(TouchPhase.Moved, new Vector2(-4.2f, -0.5f), 0, 2.5f);
        Engine.Frame();
        // Materials are captured on one frame and checked on the next: a destroyed Unity object
        // converts to false, so each copy must be gone after the redraw, and NotEmpty keeps the
        // check from passing on an empty array.
        var copies = UnityEngine.Object.FindObjectsOfType<LineRenderer>().Select(l => l.sharedMaterial).ToArray();
        Engine.Frame();
        Assert.NotEmpty(copies);
        Assert.All(copies, m => Assert.False(m));
        Do("touch Ended -4.2 -0.5");
        Assert.Equal(25f, pressed.GetComponent<Rigidbody2D>().velocity.magnitude, 0);
    }

    [Fact]
    public void AHeadShotKillsScoresAndBringsTheNextWave()
    {
        Play();
        var enemy = Enemy;
        Assert.Equal(EnemyType.Green, enemy.Type);
        Engine.Run(1.1f);
        Assert.True(Engine.Contact(Shoot(), enemy.transform.Find("head").gameObject));

        Assert.Equal(1, Score);
        Assert.Equal(1, Pref("SingleTotalKills"));
        Assert.Equal(1, Pref("SingleMaxKillStreak"));
        Assert.Equal(1, PlayGamesPlatform.Scores.Values.Single());
        Engine.Run(2.1f);
        // The killed enemy is destroyed within 2.1 s, so its reference compares as null.
        Assert.False(enemy);
        Assert.Equal(EnemyType.Green, Enemy.Type);
        Assert.Equal(4, Gm.AvailableSpawnIndexes.Count);
    }

    [Fact]
    public void EnemyArrowsTakeHealthByPartAndTheLastOneKills()
    {
        Play();
        HitPlayer("body1");
        Engine.Frame();
        // A body hit takes 50 of the 100 health.
        Assert.Equal(50, Health);
        Engine.Run(1f);
        EnemyArrow();
        Do("hit enemyArrow Player/legLeft"); // the host takes the arrow in flight, not the one stuck in the body
        // A leg hit takes 34, from 50 to 16.
        Assert.Equal(16, Health);
        Engine.Run(1f);
        // The next leg hit takes more than the 16 left, so the game ends.
        HitPlayer("legRight");
        Engine.Frame();

        Assert.True(Gm.IsGameOver);
        Assert.Equal(1, Pref("SingleTotalDeaths"));
        Engine.Run(2.1f);
        Assert.True(Find("ContinueScreen").activeSelf);
        // The first continue costs 250 coins.
        Assert.Equal("250", Find("ContinuePriceText").GetComponent<Text>().text);
    }

    [Fact]
    public void ATouchOnTheRightRaisesTheShieldThatStopsArrowsOncePerWave()
    {
        Play();
        var arrow = EnemyArrow();
        Engine.Touch(TouchPhase.Began, new Vector2(4f, 0f));
        Engine.Frame();
        Assert.True(Gm.Shield.activeSelf);
        // The default shield lasts 1.2 s and its timer shows that at once.
        Assert.Equal("1.2", Find("ShieldTimer").GetComponent<Text>().text);
        // The blocked arrow turns kinematic and the player keeps full health.
        Assert.True(Engine.Contact(arrow, Gm.Shield));
        Assert.True(arrow.GetComponent<Rigidbody2D>().isKinematic);
        Assert.Equal(100, Health);
        Engine.Touch(TouchPhase.Ended, new Vector2(4f, 0f));
        Engine.Frame();
        // Ending the touch only hides ShieldImage; the shield itself stays up until its time runs
        // out.
        Assert.False(Find("ShieldImage").activeSelf);

        Engine.Run(1.2f);
        Assert.False(Gm.Shield.activeSelf);
        // When the shield drops, the arrow it stopped is removed too.
        Assert.False(arrow);
        Engine.Touch(TouchPhase.Began, new Vector2(4f, 0f));
        Engine.Frame();
        // A second touch in the same wave raises nothing, so the shield is used once per wave.
        Assert.False(Gm.Shield.activeSelf);
    }

    [Fact]
    public void GiftsDropAboveTheEnemyAndShootingThemPays()
    {
        Play("pref CoinCount 10");
        Engine.Run(10f);
        var coins = GameObject.FindGameObjectWithTag("CoinCase");
        // The coin case drops at the enemy's x position.
        Assert.Equal(Enemy.transform.position.x, coins.transform.position.x);
        Engine.Contact(Shoot(), coins);
        Engine.Run(0.8f);
        // Starting from 10, the coin case pays 25, giving 35.
        Assert.Equal(35, Pref("CoinCount"));
        Assert.Equal("35", Find("CoinsText").GetComponent<Text>().text);
        Assert.False(coins);

        GameObject helmet = null;
        // Up to ten 10 s waits for a helmet; if none drops, helmet stays null and the Contact
        // below gets null.
        for (int i = 0; i < 10 && !helmet; i++)
        {
            Engine.Run(10f);
            helmet = GameObject.FindGameObjectWithTag("HelmetPrefab");
        }
        Engine.Contact(Shoot(), helmet);
        Assert.Equal("helmet", Find("Player/head").transform.GetChild(0).name);
        // Once worn, the helmet moves under Player/head and its tag changes from HelmetPrefab to
        // Helmet.
        Assert.Equal("Helmet", helmet.tag);
    }

    [Fact]
    public void ABatShotPaysTwentyCoinsAndABatThatReachesThePlayerBites()
    {
        Play();
        Do("call GameManager.InstantiateCampaignEnemy bat");
        Engine.Run(1.1f);
        Assert.True(Engine.Contact(Shoot(), Find("Bat")));
        Engine.Run(0.6f);
        // A shot bat pays 20 coins from 0, and it is gone within 1.1 s of the hit.
        Assert.Equal(20, Pref("CoinCount"));
        Engine.Run(0.5f);
        Assert.Null(GameObject.FindGameObjectWithTag("Bat"));

        Do("call GameManager.InstantiateCampaignEnemy bat");
        Assert.True(Engine.Contact(Find("Bat"), Find("Player/head")));
        // A bat that reaches the head takes 50 of the 100 health.
        Assert.Equal(50, Field<int>(Gm, "playerHealth"));
    }

    [Fact]
    public void AVideoRevivesAndAVideoDoublesTheCoinsEarned()
    {
        // The bat kill earns 20 coins, so doubling offers 20 more, for 40 in all.
        Play();
        Do("call GameManager.InstantiateCampaignEnemy bat");
        Engine.Run(1.1f);
        Engine.Contact(Shoot(), Find("Bat"));
        Engine.Run(1f);
        Die();
        Do("button ContinueVideoButton");
        // 3.2 s covers the countdown that follows a revive.
        Engine.Run(3.2f);
        Assert.False(Gm.IsGameOver);
        Assert.Equal(100, Health);

        Die();
        Do("button X2CoinsButton");
        Assert.Equal("Watch a video to win 20 more coins!", Find("X2CoinsText").GetComponent<Text>().text);
        Do("button X2YesButton");
        Engine.Run(0.2f);
        Assert.Equal(40, Pref("CoinCount"));
        Assert.True(Find("GameOverScreen").activeSelf);
        Assert.EndsWith("40", Find("CoinsEarnedText").GetComponent<Text>().text);
    }

    [Fact]
    public void PauseStopsTheGameAndTheButtonsAndEscapeResumeRestartAndGoHome()
    {
        Play();
        // Escape during play goes home and marks the game for resuming with StateReturn 1.
        Do("key Escape");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Pref("StateReturn"));

        Do("scene SingleMain");
        var arrow = EnemyArrow();
        Do("button PauseButton");
        Assert.Equal(0f, Time.timeScale);
        // With timeScale at 0 the arrow must not move during a whole second.
        Vector3 at = arrow.transform.position;
        Engine.Run(1f);
        Assert.Equal(at, arrow.transform.position);
        Do("key Escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find("PauseScreen").activeSelf);

        var gm = Gm;
        Do("button PauseButton\nbutton PauseRestartButton\nbutton RestartYesButton");
        Engine.Run(0.1f);
        // Restarting reloads the scene, so the old GameManager is destroyed and compares as null,
        // and timeScale is back to 1.
        Assert.False(gm);
        Assert.Equal(1f, Time.timeScale);

        Do("button PauseButton\nbutton PauseHomeButton");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Going home from the pause screen also restores timeScale, so the menu does not stay
        // frozen.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void LeavingSavesAndTheNextGameResumesAfterTheCountdown()
    {
        // Saved state: score 25, health 50 and two enemies at spawn points 3 and 1.
        Play("pref StateReturn 1\npref StateScore 25\npref StatePlayerHealth 50\npref StateNumOfEnemies 2\npref StateEnemy0SPI 3\npref StateEnemy1SPI 1");
        Engine.Run(2.9f);
        // The game is paused at 2.9 s and running at 3.2 s, so the resume countdown ends in
        // between.
        Assert.True(Gm.IsGamePaused);
        Engine.Run(0.3f);
        Assert.Equal(25, Score);
        Assert.Equal(50, Health);
        var enemies = UnityEngine.Object.FindObjectsOfType<EnemyBehaviour>();
        Assert.Equal(new[] { 3, 1 }, enemies.Select(e => e.SpawnPointIndex));
        // StateReturn is cleared once the state is loaded, so a save is resumed only once.
        Assert.Equal(0, Pref("StateReturn"));

        Engine.Run(1.1f);
        // Kills the enemy from point 3, so 26 is saved with the one left at point 1.
        Engine.Contact(Shoot(), enemies[0].transform.Find("head").gameObject);
        Engine.Run(2.1f);
        // Waiting for an arrow in flight makes sure the save has arrows to count.
        EnemyArrow();
        Do("key Escape");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Pref("StateReturn"));
        Assert.Equal(26, Pref("StateScore"));
        Assert.Equal(1, Pref("StateNumOfEnemies"));
        Assert.Equal(1, Pref("StateEnemy0SPI"));
        int flying = Pref("StateNumOfEnemyArrows");
        Assert.True(flying > 0);

        Do("scene SingleMain");
        Engine.Run(3.2f);
        Assert.Equal(26, Score);
        var points = UnityEngine.Object.FindObjectsOfType<EnemyBehaviour>().Select(e => e.SpawnPointIndex).ToList();
        Assert.Equal(1, points[0]);
        // After the reload the saved enemy at point 1 comes first, and any new ones take other
        // points, so no two share a point.
        Assert.Equal(points.Count, points.Distinct().Count());
        Assert.Equal(flying, UnityEngine.Object.FindObjectsOfType<EnemyArrowMovement>().Count(a => a.isThrown));
    }

    [Fact]
    public void VideoOffersLendABowForItsTimeAndThePotionHealsAndClearsArrows()
    {
        // The remote config value sets how long the offered bow is lent: 5 s here.
        FirebaseRemoteConfig.SetServerValue("special_offer_lovely_bow_time", 5);
        Play();
        Do("button InGameOfferButton");
        // The offer screen pauses the game until a choice is made.
        Assert.Equal(0f, Time.timeScale);
        Do("button OfferBowButton");
        Engine.Run(0.2f);
        Assert.Equal(BowType.Bow3, InventoryController.instance.CurrentBow);
        Assert.Equal(1f, Time.timeScale);
        Engine.Run(5f);
        Assert.Equal(BowType.Standard, InventoryController.instance.CurrentBow);

        HitPlayer("body1");
        var flying = EnemyArrow();
        Do("button InGamePotionButton\nbutton PotionVideoButton");
        Engine.Run(2f);
        Assert.Equal(100, Health);
        // The potion video brings health back to 100 and removes the enemy arrow in flight.
        Assert.False(flying);
    }

    // ---- rules and error paths ----

    [Fact]
    public void ItemsAndCharactersChangeTheDamage()
    {
        Play("call InventoryController.ItemBought Mithril\ncall InventoryController.SetCurrentItem Mithril");
        HitPlayer("body1");
        Engine.Frame();
        // With Mithril a body hit takes only 25, from 100 to 75.
        Assert.Equal(75, Health);

        Do("call InventoryController.ItemBought Yorick_Skull\ncall InventoryController.SetCurrentItem Yorick_Skull");
        HitPlayer("head");
        Engine.Frame();
        // With Yorick_Skull a head shot takes 50 instead of killing: 75 down to 25.
        Assert.Equal(25, Health);
        Assert.False(Gm.IsGameOver);

        Do("call InventoryController.CharacterBought Bogatyr\nscene SingleMain");
        Engine.Run(0.1f);
        Assert.Equal(200f, Find("HealthSlider").GetComponent<Slider>().maxValue);
        HitPlayer("head");
        Engine.Frame();
        // Bogatyr raises the maximum to 200, and the head hit takes 50, down to 150.
        Assert.Equal(150, Health);
    }

    [Fact]
    public void ShieldTimesAndCharges()
    {
        // A long shield plus the ExtraShield item gives two charges, each lasting between 2.1 and
        // 2.3 s.
        Play("call InventoryController.ShieldBought Long\ncall InventoryController.ItemBought ExtraShield\ncall InventoryController.SetCurrentItem ExtraShield");
        Assert.True(Find("ShieldImage2").activeSelf);
        for (int i = 0; i < 2; i++)
        {
            Engine.Touch(TouchPhase.Began, new Vector2(4f, 0f));
            Engine.Frame();
            Assert.True(Gm.Shield.activeSelf);
            Engine.Touch(TouchPhase.Ended, new Vector2(4f, 0f));
            Engine.Run(2.1f);
            Assert.True(Gm.Shield.activeSelf);
            Engine.Run(0.2f);
            Assert.False(Gm.Shield.activeSelf);
        }
        // With both charges spent, a third touch raises nothing.
        Engine.Touch(TouchPhase.Began, new Vector2(4f, 0f));
        Engine.Frame();
        Assert.False(Gm.Shield.activeSelf);
    }

    [Fact]
    public void ContinuePriceDoublesDiamondsPayTheShortfallAndTheCountdownEndsTheGame()
    {
        Play("pref CoinCount 300\npref DiamondCount 2\npref SingleMaxKillStreak 7");
        Die();
        Do("button ContinueCoinButton");
        // The first continue costs 250, leaving 50 of the 300 coins.
        Assert.Equal(50, Pref("CoinCount"));
        Engine.Run(3.1f);
        Assert.False(Gm.IsGameOver);

        Die();
        // The price doubles on each death: 250, 500, then 1000.
        Assert.Equal("500", Find("ContinuePriceText").GetComponent<Text>().text);
        Do("button ContinueCoinButton");
        // With 50 coins against 500, the popup offers the shortfall for 2 diamonds, which takes
        // both.
        Assert.Equal("2", Find("Diamonds4CoinsPopup/Button/Text").GetComponent<Text>().text);
        Do("button Diamonds4CoinsPopup/Button");
        Assert.Equal(0, Pref("DiamondCount"));
        Engine.Run(3.1f);
        Assert.False(Gm.IsGameOver);

        Die();
        // This time no video continue is offered.
        Assert.False(Find("ContinueVideoButton").activeSelf);
        Assert.Equal("1000", Find("ContinuePriceText").GetComponent<Text>().text);
        Engine.Run(2.5f);
        Assert.True(Find("ContinueScreen").activeSelf);
        Engine.Run(0.6f);
        // Left alone, the continue screen stays past 2.5 s and gives way to game over by 3.1 s.
        Assert.True(Find("GameOverScreen").activeSelf);
        Assert.Equal("Total kills: 0", Find("TotalKillsText").GetComponent<Text>().text);
        // The high score shown is the SingleMaxKillStreak pref set to 7.
        Assert.Equal("Highscore: 7", Find("HighScoreText").GetComponent<Text>().text);
        Assert.StartsWith("Time played: 00:00:", Find("TimePlayedText").GetComponent<Text>().text);
    }

    [Fact]
    public void HealsStopAtTheMaximumAndPlayTimeIsCountedOnce()
    {
        // With MedicinalHerbs a health potion drops; the loop waits up to 700 frames for it.
        Play("call InventoryController.ItemBought MedicinalHerbs");
        float start = Time.time;
        HitPlayer("body1");
        GameObject potion = null;
        for (int i = 0; i < 700 && !potion; i++)
        {
            Engine.Frame();
            potion = GameObject.FindGameObjectWithTag("HealthPotion");
        }
        Engine.Contact(Shoot(), potion);
        Engine.Run(2f);
        // After a body hit at 50, the potion heals no further than the maximum of 100.
        Assert.Equal(100, Field<int>(Gm, "playerHealth"));

        Do("call InventoryController.ItemBought PhilosopherStone\nscene SingleMain");
        Engine.Run(0.1f);
        HitPlayer("body1");
        Engine.Run(6f);
        // With PhilosopherStone health regrows over 6 s but stays capped at 100.
        Assert.Equal(100, Field<int>(Gm, "playerHealth"));

        Do("call GameManager.GameOverScreenShow\nscene MainMenu");
        // The third argument is a tolerance: HoursPlayed must match the whole seconds since start
        // within 1, so time is added once although both game over and leaving the scene follow.
        Assert.Equal((int)(Time.time - start), Pref("HoursPlayed"), 1f);
    }

    [Fact]
    public void EnemiesAimAtTheHeadAfterFifteenSecondsAndTheirNockedArrowGoesWithThem()
    {
        Play();
        var enemy = Enemy;
        Engine.Run(15.1f);
        // Arrows already thrown are recorded so the loop finds the first arrow shot after 15 s.
        var old = UnityEngine.Object.FindObjectsOfType<EnemyArrowMovement>().Where(a => a.isThrown).ToList();
        Rigidbody2D shot = null;
        for (int i = 0; i < 300 && !shot; i++)
        {
            Engine.Frame();
            shot = UnityEngine.Object.FindObjectsOfType<EnemyArrowMovement>().Where(a => a.isThrown && !old.Contains(a)).Select(a => a.GetComponent<Rigidbody2D>()).FirstOrDefault();
        }
        // That arrow's speed matches HeadShotSpeeds for the enemy's spawn point.
        Assert.Equal(Gm.HeadShotSpeeds[enemy.SpawnPointIndex], shot.velocity.magnitude, 0);

        Engine.Run(1.1f);
        Engine.Contact(Shoot(), enemy.transform.Find("head").gameObject);
        Engine.Run(1.6f);
        // After the kill no nocked enemy arrow remains, so it leaves with its enemy.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<EnemyArrowMovement>(), a => !a.isThrown);
    }

    [Fact]
    public void TheDragonBurnsWhileItsFlameTouchesAndFallsToOneBlackArrow()
    {
        Play("call InventoryController.ItemBought BlackArrow\ncall InventoryController.SetCurrentItem BlackArrow");
        Do("call GameManager.InstantiateCampaignEnemy dragon");
        var fire = Find("Dragon1/fire");
        for (int i = 0; i < 400 && !fire.activeSelf; i++) Engine.Frame();
        Assert.True(Engine.Contact(fire, Find("Player/body1")));
        Engine.Frame(10);
        // Ten frames in the flame leave health between 78 and 82, roughly 2 lost each frame from
        // 100.
        Assert.InRange(Field<int>(Gm, "playerHealth"), 78, 82);

        Engine.Run(1.1f);
        Assert.True(Engine.Contact(Shoot(), Find("Dragon1/head")));
        // One BlackArrow head shot kills the dragon and scores 1.
        Assert.Equal(1, Score);
    }

    [Fact]
    public void FirstGameTurnsAdsOnUnlessBoughtOff()
    {
        Play();
        // Playing the first game sets ShowAd to 1, while an existing FirstStart of 1 leaves a
        // ShowAd of 0 alone.
        Assert.Equal(1, Pref("ShowAd"));
        Do("pref FirstStart 1\npref ShowAd 0\nscene SingleMain");
        Assert.Equal(0, Pref("ShowAd"));
    }
}
