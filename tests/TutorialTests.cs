/*
 * Plays the tutorial and the training range through simulated presses, drags, touches and
 * contacts, checking popups, arrow flight, shield use, pause and scene changes. The helpers build
 * the common paths: Shoot pulls and releases in the lower-left quarter, StartTutorial gets past
 * the splash to map A's first level, TutorialEnemy runs on until the tutorial enemy appears, and
 * Until polls frame by frame for an object. Training tests set the Try fields or buy gear first,
 * then load the range with Scene.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The tutorial and the training range.</summary>
public class TutorialTests : GameTest
{
    static bool Active(string path) => Host.Find(path).activeInHierarchy;

    /// <summary>
    /// FindObjectsOfType returns only active objects of the type across loaded scenes.
    /// </summary>
    static T[] All<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>();

    /// <summary>Runs frames until the answer is there (at most the given seconds).</summary>
    static T Until<T>(Func<T> answer, float seconds) where T : class
    {
        // Time is counted in whole frames of Engine.FrameTime. After the limit, one last look is
        // returned, which may be null.
        for (float t = 0; t < seconds; t += Engine.FrameTime)
        {
            T a = answer();
            if (a != null) return a;
            Engine.Frame();
        }
        return answer();
    }

    /// <summary>A pull from (-3,-3) back to (-3+dx, -3+dy) in the lower-left quarter, then the release.</summary>
    void Shoot(float dx = -1f, float dy = -0.5f)
    {
        Do("press -3 -3");
        // Invariant formatting keeps the decimal point a dot; for example, -3 + -0.5 prints as
        // -3.5 whatever the culture.
        Do(FormattableString.Invariant($"drag {-3 + dx} {-3 + dy}"));
        Engine.Run(0.2f);
        Do(FormattableString.Invariant($"release {-3 + dx} {-3 + dy}"));
    }

    /// <summary>Loads a scene and runs its first frame (its Start).</summary>
    void Scene(string name)
    {
        Do("scene " + name);
        Engine.Frame();
    }

    /// <summary>Map A's first level while the tutorial is not finished.</summary>
    void StartTutorial()
    {
        // 3.1 s gets past the splash to the main menu, matching the start-up timing in StartTests.
        Engine.Run(3.1f);
        Do("scene CampaignMapA");
        Engine.Run(0.5f);
        Do("button Town-1");
        Engine.Frame();
    }

    /// <summary>Runs the tutorial past the pull demo (a release ends it) to the enemy's coming.</summary>
    GameObject TutorialEnemy()
    {
        StartTutorial();
        Engine.Run(3.2f);
        // Any release ends the pull demo; the enemy then has up to 5 s to appear.
        Do("release 2 2");
        return Until(() => Host.Find("TutorialEnemy"), 5f);
    }

    [Fact]
    public void TutorialShowsThePullThenTheEnemyAndUsingTheShieldShowsTheReadyPopup()
    {
        StartTutorial();
        Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
        Assert.True(Active("leftHalf"));
        // After 3.2 s the left-side hint gives way to the shooting hint with the hand, which stays
        // up through five more seconds until a shot is taken.
        Engine.Run(3.2f);
        Assert.False(Active("popupLeft"));
        Assert.True(Active("popupShooting") && Active("hand"));
        Engine.Run(5f);
        Assert.True(Active("popupShooting"));

        Engine.Run(1f);
        Shoot();
        // Exactly one arrow flies, moving fast to the right.
        Assert.Single(All<TutorialArrow>(), a => a.isThrown && a.GetComponent<Rigidbody2D>().velocity.x > 5f);
        Engine.Run(2.7f);
        // The right-side hint follows; 3.5 s later come the enemy and the blocking hint.
        Assert.True(Active("popupRight"));
        Assert.False(Active("popupShooting"));
        Engine.Run(3.5f);
        Assert.NotNull(Host.Find("TutorialEnemy"));
        Assert.True(Active("popupBlocking"));

        // A touch on the right half (x = 3) counts as using the shield and brings up the ready
        // popup.
        Do("touch Began 3 0");
        Do("touch Ended 3 0");
        Assert.True(Active("popupReady"));
        Assert.False(Active("popupBlocking"));
    }

    [Fact]
    public void TutorialEnemyShootsThePlayerIsStoppedByTheShieldAndDiesOfAHeadShot()
    {
        var enemy = TutorialEnemy();
        var first = Until(() => All<TutorialEnemyArrow>().FirstOrDefault(a => a.isThrown), 5f);
        // The enemy plays its pull animation and shoots left and upward.
        Assert.Contains("BowPull", enemy.GetComponentInChildren<Animator>().played);
        Vector2 v = first.GetComponent<Rigidbody2D>().velocity;
        Assert.True(v.x < -5f && v.y > 5f);
        var body = Host.Find("Player/body");
        // A hit on the body leaves blood on it and stops the arrow dead.
        Engine.Contact(first.gameObject, body);
        Assert.NotNull(body.transform.Find("blood(Clone)"));
        Assert.Equal(Vector2.zero, first.GetComponent<Rigidbody2D>().velocity);

        // A second finger on the right half raises the shield; the next arrow sticks in it.
        var second = Until(() => All<TutorialEnemyArrow>().FirstOrDefault(a => a != first && a.isThrown), 5f);
        // Finger id 1 keeps this touch separate from the pulling finger.
        Engine.Touch(TouchPhase.Began, new Vector2(3f, 0f), 1);
        Engine.Frame();
        var shield = Host.Find("shield");
        Assert.True(shield.activeSelf);
        Engine.Contact(second.gameObject, shield);
        // The blocked arrow becomes a child of the shield.
        Assert.Equal(shield.transform, second.transform.parent);
        Assert.True(Active("popupReady"));
        Engine.Touch(TouchPhase.Ended, new Vector2(3f, 0f), 1);

        Engine.Run(1.2f);
        Shoot();
        var arrow = All<TutorialArrow>().First(a => a.isThrown);
        // The head shot shows the headshot text and sticks the arrow under a child of the enemy.
        // Within 2.1 s the enemy is destroyed, which Unity's == null reports.
        Engine.Contact(arrow.gameObject, Host.Find("TutorialEnemy/head"));
        Assert.True(Active("TutorialEnemy/headshotText"));
        Assert.Equal("TutorialEnemy", arrow.transform.parent.parent.name.Replace("(Clone)", ""));
        Engine.Run(2.1f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void StartRealBattleFinishesTheTutorialAndPauseResumeAndHomeWork()
    {
        StartTutorial();
        // Pause freezes time and shows the pause screen. Escape followed by the Home button leaves
        // for map A with time running again.
        Do("button PauseButton");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Active("pauseScreen"));
        Do("button ResumeButton");
        Assert.Equal(1f, Time.timeScale);
        Do("key Escape");
        Do("button HomeButton");
        Assert.Equal("CampaignMapA", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);

        // Outside campaign mode the real battle is CampaignIsland.
        InventoryController.instance.CampaignMode = false;
        Scene("Tutorial");
        // ShieldUsed brings the tutorial to its ready step, as the shield touch does in the first
        // test.
        Do("call TutorialManager.ShieldUsed");
        Do("button StartRealBattleButton");
        Assert.Equal("CampaignIsland", SceneManager.GetActiveScene().name);

        InventoryController.instance.CampaignMode = true;
        Scene("Tutorial");
        Do("call TutorialManager.ShieldUsed");
        Do("button StartRealBattleButton");
        Engine.Run(1f);
        // In campaign mode it takes a second to reach SingleMain, with both managers alive and the
        // tutorial saved as finished.
        Assert.Equal("SingleMain", SceneManager.GetActiveScene().name);
        Assert.True(GameManager.instance && CampaignAManager.instance);
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("TutorialFinished", 0));
    }

    [Fact]
    public void TrainingWearsTheTriedChukonuShootsThreeArrowsCountsHitsAndGoesBackToTheShopTab()
    {
        Engine.Run(3.1f);
        // Helmet2, bought after the splash, becomes the worn helmet, which the range shows next to
        // the tried bow.
        Do("call InventoryController.HelmetBought 2");
        Scene("Shop");
        Do("button TabBow");
        Do("button TryBow8");
        Engine.Frame();
        Assert.Equal("Training", SceneManager.GetActiveScene().name);
        // TryBow8 is the Chukonu, and the range's bow wears its sprite.
        Assert.Equal("bowSprites8", Host.Find("PlayerBow").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("helmetSprites2", Host.Find("Player/head/helmet").GetComponent<SpriteRenderer>().sprite.name);

        Engine.Run(1.1f);
        Do("press -3 -3");
        Do("drag -3.2 -3.1");
        // A short pull of 0.2 by 0.1 already shows the fully drawn bow, PlayerBow4.
        Assert.NotNull(Host.Find("PlayerBow4"));
        Do("release -3.2 -3.1");
        Engine.Run(0.5f);
        var arrows = All<ArrowMovementTraining>().Where(a => a.isThrown).ToArray();
        // The Chukonu fires three arrows at once, each moving faster than 10 to the right.
        Assert.Equal(3, arrows.Length);
        Assert.All(arrows, a => Assert.True(a.GetComponent<Rigidbody2D>().velocity.x > 10f));

        Engine.Contact(arrows[0].gameObject, Host.Find("Target/head"));
        Engine.Contact(arrows[1].gameObject, Host.Find("Target/body"));
        Engine.Contact(arrows[2].gameObject, Host.Find("Target/legs"));
        // The third arrow sticks in the legs, so its later body contact adds nothing and each
        // counter reads 1.
        Engine.Contact(arrows[2].gameObject, Host.Find("Target/body"));
        Assert.Equal(new[] { "1", "1", "1" }, new[] { "headShotsText", "bodyShotsText", "legShotsText" }.Select(t => Host.Find(t).GetComponent<UnityEngine.UI.Text>().text));
        Assert.Equal(Host.Find("Target/legs").transform, arrows[2].transform.parent);

        // The shield rises on the touch and is down again 1.3 s after the finger lifts.
        Do("touch Began 3 0");
        Assert.True(Host.Find("shield").activeSelf);
        Do("touch Ended 3 0");
        Engine.Run(1.3f);
        Assert.False(Host.Find("shield").activeSelf);

        // Back returns to the shop with the bow tab open, the tab that Try recorded.
        Do("button BackButton");
        Engine.Frame();
        Assert.Equal("Shop", SceneManager.GetActiveScene().name);
        Assert.True(Active("ContainerBow"));
        Assert.False(Active("ContainerCharacter"));

        // The equipped Chukonu pulls at full strength while an arrow is tried.
        Do("pref DiamondCount 40\nbutton TabBow\nbutton BuyBow8\nbutton TabArrow\nbutton TryArrow2");
        // 40 diamonds buys the rental, so the Chukonu is worn while Arrow2 is tried.
        Engine.Run(1.2f);
        Do("press -3 -3\ndrag -3.2 -3.1");
        Assert.NotNull(Host.Find("PlayerBow4"));
    }

    [Fact]
    public void ATutorialArrowReleasedBeforeItIsNockedWhilePausedOrOutsideTheLowerLeftStays()
    {
        StartTutorial();
        // Straight after the tutorial starts the arrow is not yet nocked, so the release does
        // nothing.
        Shoot();
        Assert.DoesNotContain(All<TutorialArrow>(), a => a.isThrown);
        Engine.Run(1f);
        // Escape pauses, and a shot taken while paused stays put.
        Do("key Escape");
        Shoot();
        Assert.DoesNotContain(All<TutorialArrow>(), a => a.isThrown);

        // A second Escape resumes. A pull starting at x = 2 lies outside the lower-left quarter.
        Do("key Escape");
        Do("press 2 -3");
        Do("drag 1 -3.5");
        Do("release 1 -3.5");
        Assert.DoesNotContain(All<TutorialArrow>(), a => a.isThrown);
    }

    [Fact]
    public void TrainingPathLengthFollowsTheBowThenTheItem()
    {
        Engine.Run(3.1f);
        Do("call InventoryController.BowBought 4");
        Scene("Training");
        // With Bow4 worn the path reaches up to 2 × 2.3 = 4.6, with 0.7 of slack below.
        Assert.InRange(PathLength(), 2 * 2.3f - 0.7f, 2 * 2.3f);

        InventoryController.instance.TryBow = BowType.Standard;
        InventoryController.instance.TryItem = ItemType.HawkEye;
        Do("call InventoryController.SetCurrentBow 0");
        Scene("Training");
        // With the Standard bow, the tried HawkEye stretches the path to 4 × 2.3 = 9.2, so it must
        // fall between 8.5 and 9.2.
        Assert.InRange(PathLength(), 4 * 2.3f - 0.7f, 4 * 2.3f);

        InventoryController.instance.TryItem = ItemType.None;
        Scene("Training");
        // With no item and the Standard bow, no path is drawn, and PathLength returns 0.
        Assert.Equal(0f, PathLength());
    }

    /// <summary>Aims without releasing and measures the dotted path drawn from the arrow.</summary>
    float PathLength()
    {
        // The 1.1 s lead before pressing matches the one the other range tests give before a shot.
        Engine.Run(1.1f);
        Do("press -3 -3");
        Do("drag -4 -3.5");
        // The two-point line renderers are the path's pieces, collected while the aim is still
        // held.
        var lines = All<LineRenderer>().Where(l => l.positionCount == 2).ToArray();
        Do("release -2 2");
        // The redrawn path takes its lines' material copies with it.
        Assert.All(lines, l => Assert.False(l.sharedMaterial));
        if (lines.Length == 0) return 0f;
        var arrow = All<ArrowMovementTraining>().First(a => !a.isThrown);
        // The length is the farthest line end from the arrow that was not shot.
        return lines.Max(l => Vector3.Distance(arrow.transform.position, l.GetPosition(1)));
    }

    [Fact]
    public void ATriedSolidShieldHoldsTheBowButAPermeableOneLetsItShoot()
    {
        Engine.Run(3.1f);
        Scene("Training");
        Engine.Run(1.1f);
        // A second finger (id 1) on the right half holds the shield up during the pull.
        Do("touch Began 3 0 1");
        Shoot();
        // With the solid shield up no arrow leaves, and the wait warning shows.
        Assert.DoesNotContain(All<ArrowMovementTraining>(), a => a.isThrown);
        Assert.True(TrainingManager.instance.ShieldWaitWarning.activeSelf);
        Do("touch Ended 3 0 1");

        // With a Permeable shield tried the shot goes through; the shield still shows at 1 s and
        // is down by 1.3 s.
        InventoryController.instance.TryShield = ShieldType.Permeable;
        Scene("Training");
        Engine.Run(1.1f);
        Do("touch Began 3 0 1");
        Shoot();
        Assert.Single(All<ArrowMovementTraining>(), a => a.isThrown);
        Engine.Run(1f);
        Assert.True(Host.Find("shield").activeSelf);
        Engine.Run(0.3f);
        Assert.False(Host.Find("shield").activeSelf);
    }

    [Fact]
    public void APausedRangeTakesNoShotAndTheBackKeyLeavesForTheShop()
    {
        Engine.Run(3.1f);
        Scene("Training");
        Engine.Run(1.1f);
        Do("button PauseButton");
        // Pausing sets the time scale to 0, and the pull fires nothing.
        Shoot();
        Assert.Equal(0f, Time.timeScale);
        Assert.DoesNotContain(All<ArrowMovementTraining>(), a => a.isThrown);

        // Escape on the paused range goes to the shop and restores the time scale to 1.
        Do("key Escape");
        Assert.Equal("Shop", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
    }
}
