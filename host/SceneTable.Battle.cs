/*
 * Registers the endless battle scene and the Single/ prefabs through Scene and Prefab, and builds
 * them in code: the player, spawn points, bows, arrows, ground enemies, the dragon, the bat and
 * the gifts. BattleSingleMain lays out the scene and hands GameManager and UIMain their objects by
 * field name through Set, and it wires each button's onClick to a UIMain or GameManager method.
 * Enemy shot speeds are worked out once per spawn point by BattleShotSpeed and kept in two arrays
 * parallel to the spawn points. Sprite arrays get no sprites here; only their lengths are recorded
 * in arraySizes, keyed as Type.field.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneTable
{
    // Where the player stands and where enemies spawn (world units; the screen is 17.8 x 10).
    static readonly Vector3 battlePlayerPos = new Vector3(-6f, -1.5f, 0f);
    /// <summary>
    /// The bow, and so the nocked arrow, sits up and to the right of the player's feet;
    /// BattlePlayerArrow starts a flying arrow 0.1 further right, where the bow's Arrow child sits.
    /// </summary>
    static readonly Vector3 battleBowPos = new Vector3(-5.6f, -0.6f, 0f);
    /// <summary>
    /// BattleSingleMain creates one SpawnPoint object and one pair of shot speeds for each of
    /// these, in this order.
    /// </summary>
    static readonly Vector3[] battleSpawnPoints =
    {
        new Vector3(2.5f, -1.5f, 0f), new Vector3(3.8f, -0.5f, 0f), new Vector3(5.1f, -1.5f, 0f),
        new Vector3(6.4f, 0.5f, 0f), new Vector3(7.7f, -1.5f, 0f)
    };
    // An enemy's arrow leaves from here, relative to the enemy.
    static readonly Vector3 battleEnemyBow = new Vector3(-0.4f, 1f, 0f);

    /// <summary>The endless battle (SingleMain) and the Resources prefabs under Single/.</summary>
    static partial void BattleScenes()
    {
        Scene("SingleMain", BattleSingleMain);

        // The foreach variable is a fresh one on each pass, so every lambda builds the bow it was
        // registered under.
        foreach (var bow in new[] { "PlayerBow", "PlayerBow2", "PlayerBow3", "PlayerBow4", "PlayerBowShieldActive", "PlayerBowChukonu" })
            Prefab("Single/" + bow, () => BattleBow(bow));
        // The arrow start marker sits at the bow, with an arrow sprite as its child.
        Prefab("Single/playerArrowStart", () =>
        {
            var go = Obj("playerArrowStart");
            Obj("arrow", null, go, typeof(SpriteRenderer));
            go.transform.position = battleBowPos;
            return go;
        });
        // All three player arrow kinds are built the same way.
        Prefab("Single/arrowNormal", () => BattlePlayerArrow());
        Prefab("Single/arrowFlamedFrame", () => BattlePlayerArrow());
        Prefab("Single/arrowStrongFrame", () => BattlePlayerArrow());
        // This prefab is built as thrown, unlike the arrow each enemy carries, which BattleEnemy
        // builds with isThrown false.
        Prefab("Single/enemyArrowStatePrefab", () => BattleEnemyArrow(true));

        // Only the green enemy goes without a helmet.
        Prefab("Single/JointEnemyGreenLastNew", () => BattleEnemy(EnemyType.Green, false));
        Prefab("Single/JointEnemyYellowLastNew", () => BattleEnemy(EnemyType.Yellow, true));
        Prefab("Single/JointEnemyRedLastNew", () => BattleEnemy(EnemyType.Red, true));
        Prefab("Single/JointEnemyJanissary", () => BattleEnemy(EnemyType.Janissary, true));
        Prefab("Single/JointEnemyBogatyr", () => BattleEnemy(EnemyType.Bogatyr, true));
        Prefab("Single/JointEnemyTemplar", () => BattleEnemy(EnemyType.Templar, true));
        Prefab("Single/JointEnemyTemplarBoss", () => BattleEnemy(EnemyType.TemplarBoss, true));
        Prefab("Single/JointEnemyTemplarBossBig", () => BattleEnemy(EnemyType.TemplarBossBig, true));
        Prefab("Single/Dragon1", BattleDragon);
        Prefab("Single/Bat", () =>
        {
            // The bat has a kinematic body and a trigger collider, so its contacts are reported
            // without a physical response; its coin text starts hidden, with the coin image and
            // lucky-shot text under it.
            var bat = Obj("Bat", "Bat", null, typeof(BatBehaviour), typeof(Animator), typeof(AudioSource), typeof(Rigidbody2D), typeof(PolygonCollider2D));
            bat.GetComponent<Rigidbody2D>().isKinematic = true;
            bat.GetComponent<PolygonCollider2D>().isTrigger = true;
            var text = Inactive(Obj("coinGainText", null, bat, typeof(TextMesh)));
            Obj("coinImage", null, text, typeof(SpriteRenderer));
            Obj("luckyShotText", null, text, typeof(TextMesh));
            return bat;
        });

        // The potion and the helmet are plain gifts, while the coin cases also get a timer child.
        Prefab("Single/potion", () => BattleGift("HealthPotion", false));
        Prefab("Single/coinCase", () => BattleGift("CoinCase", true));
        Prefab("Single/coinCaseBlue", () => BattleGift("CoinCaseBlue", true));
        Prefab("Single/coinCaseRed", () => BattleGift("CoinCaseRed", true));
        Prefab("Single/helmet", () =>
        {
            // The helmet gift is an ordinary gift with a parachute sprite added under it.
            var helmet = BattleGift("HelmetPrefab", false);
            Obj("parachute", null, helmet, typeof(SpriteRenderer));
            return helmet;
        });
    }

    static void BattleSingleMain()
    {
        // The ad controllers, unless the Managers object already brought them.
        if (!IronSourceController.instance) Obj("AdControllers", null, null, typeof(IronSourceController), typeof(AdmobController));

        // The player is a tagged parent with no components of its own; its parts are placed
        // relative to its feet at battlePlayerPos.
        var player = Obj("Player", "Player");
        player.transform.position = battlePlayerPos;
        // The head's offset (0.1, 1.6) is the same one used below for the head-shot target.
        BattlePart("head", player, new Vector3(0.1f, 1.6f, 0f));
        BattlePart("body1", player, new Vector3(0f, 0.8f, 0f));
        BattlePart("legLeft", player, new Vector3(-0.15f, 0f, 0f));
        BattlePart("legRight", player, new Vector3(0.15f, 0f, 0f));
        // All six arm pieces start at the same point near the shoulder.
        foreach (var side in new[] { "Left", "Right" })
            foreach (var part in new[] { "upperArm", "lowerArm", "hand" })
                BattlePart(part + side, player, new Vector3(0.3f, 1f, 0f));
        Inactive(Obj("headshotText", null, player, typeof(TextMesh)));

        // The shield starts hidden in front of the player, with a trigger collider, so contacts
        // with it are reported without a physical response.
        var shield = Inactive(Obj("Shield", "Shield", null, typeof(SpriteRenderer), typeof(CircleCollider2D)));
        shield.transform.position = battlePlayerPos + new Vector3(1.2f, 1f, 0f);
        shield.GetComponent<CircleCollider2D>().isTrigger = true;

        var spawns = new Transform[battleSpawnPoints.Length];
        // head and foot run parallel to spawns: index i holds the speed an arrow from spawn i
        // needs to reach the player's head or feet.
        float[] head = new float[spawns.Length], foot = new float[spawns.Length];
        for (int i = 0; i < spawns.Length; i++)
        {
            spawns[i] = Obj("SpawnPoint" + i).transform;
            spawns[i].position = battleSpawnPoints[i];
            // Arrows leave from the enemy's arrowPlace, so spawn 0 shoots from (2.1, -0.5), and
            // the feet at (-6, -1.5) lie 8.1 to the left and 1 lower.
            Vector3 from = battleSpawnPoints[i] + battleEnemyBow;
            head[i] = BattleShotSpeed(from, battlePlayerPos + new Vector3(0.1f, 1.6f, 0f));
            foot[i] = BattleShotSpeed(from, battlePlayerPos);
        }

        // GameManager and UIMain both exist before any button below is wired to their methods.
        var canvas = Obj("Canvas", "Canvas", null, typeof(Canvas));
        var gmGo = Obj("GameManager", null, null, typeof(GameManager));
        var ui = Obj("UIMain", null, null, typeof(UIMain)).GetComponent<UIMain>();
        var gm = gmGo.GetComponent<GameManager>();
        // GameManager gets a bow of its own, built directly by BattleBow and standing at
        // battleBowPos.
        Set(gm, "playerBow", BattleBow("PlayerBow"));
        Set(gm, "shield", shield);
        var timer = Inactive(Obj("ShieldTimer", null, canvas, typeof(Text), typeof(ShieldTimer)));
        Set(gm, "shieldTimer", timer);
        Set(gm, "spawnPoints", spawns);
        Set(gm, "headShotSpeeds", head);
        Set(gm, "footShotSpeeds", foot);
        Set(gm, "killCountText", BattleText("KillCountText", canvas));
        Set(gm, "countDownText", BattleText("CountDownText", canvas));
        Set(gm, "coinsText", BattleText("CoinsText", canvas));
        Set(gm, "diamondsText", BattleText("DiamondsText", canvas));
        Set(gm, "playerHealthSlider", Obj("HealthSlider", null, canvas, typeof(Slider)).GetComponent<Slider>());
        Set(gm, "shieldImage", Obj("ShieldImage", null, canvas, typeof(Image)).GetComponent<Image>());
        Set(gm, "shieldImage2", Inactive(Obj("ShieldImage2", null, canvas, typeof(Image))).GetComponent<Image>());
        // The coin text prefab is a bare object with only a TextMesh on it.
        Set(gm, "coinGainTextPrefab", Engine.Prefab(() => new GameObject("coinGainText").AddComponent<TextMesh>().gameObject));

        // The continue screen starts hidden, with its slider and buttons under it; the X2 coins,
        // game over and HUD panels below follow the same pattern of a hidden parent with buttons
        // inside.
        var cont = Inactive(Obj("ContinueScreen", null, canvas));
        Set(gm, "continueScreen", cont);
        var countdown = Obj("ContinueSlider", null, cont, typeof(Slider)).GetComponent<Slider>();
        countdown.maxValue = 3f; // the 3 s that ContinueScreenActivate counts down
        Set(gm, "continueSlider", countdown);
        Set(gm, "continueVideoAdButton", BattleButton("ContinueVideoButton", cont, ui.ButtonContinueScreenVideoAd));
        var pay = BattleButton("ContinueCoinButton", cont, ui.ButtonContinueScreenPayCoin);
        Set(gm, "continuePayCoinButton", pay);
        Set(gm, "continuePayCoinText", BattleText("ContinuePriceText", pay));
        BattleButton("X2CoinsButton", cont, gm.X2CoinsScreenShow);
        var x2 = Inactive(Obj("X2CoinsScreen", null, canvas));
        Set(gm, "x2CoinsScreen", x2);
        Set(gm, "x2CoinsText", BattleText("X2CoinsText", x2));
        BattleButton("X2YesButton", x2, ui.ButtonX2CoinsScreenYes);
        BattleButton("X2NoButton", x2, ui.ButtonX2CoinsScreenNo);
        var over = Inactive(Obj("GameOverScreen", null, canvas));
        Set(gm, "gameoverScreen", over);
        foreach (var t in new[] { "totalKillsText", "highScoreText", "coinsEarnedText", "timePlayedText" })
            Set(gm, t, BattleText(char.ToUpper(t[0]) + t.Substring(1), over));
        BattleButton("GameOverHomeButton", over, ui.ButtonHome);
        BattleButton("GameOverRestartButton", over, ui.ButtonRestart);
        // Sprite arrays tied to an enum get one slot for each of its values, so there is one per
        // bow, helmet, armour or shield kind.
        foreach (var f in new[] { "bowSprites", "sadakSprites", "arrowUpSprites", "arrowRightSprites", "bow1Sprites", "bow2Sprites", "bow3Sprites", "bow4Sprites" })
            arraySizes["GameManager." + f] = Enum.GetValues(typeof(BowType)).Length;
        arraySizes["GameManager.helmetSprites"] = Enum.GetValues(typeof(HelmetType)).Length;
        arraySizes["GameManager.armorSprites"] = Enum.GetValues(typeof(ArmorType)).Length;
        foreach (var f in new[] { "shieldSprites", "shieldImageNormalSprites", "shieldImagePressedSprites" })
            arraySizes["GameManager." + f] = Enum.GetValues(typeof(ShieldType)).Length;

        // UIMain's HUD buttons and panels.
        BattleButton("PauseButton", canvas, ui.ButtonPause);
        BattleButton("InGameOfferButton", canvas, ui.ButtonInGameOffer);
        BattleButton("InGamePotionButton", canvas, ui.ButtonInGamePotion);
        var pause = Inactive(Obj("PauseScreen", null, canvas));
        Set(ui, "pauseScreen", pause);
        BattleButton("PauseResumeButton", pause, ui.ButtonPauseScreenResume);
        BattleButton("PauseHomeButton", pause, ui.ButtonPauseScreenHome);
        BattleButton("PauseRestartButton", pause, ui.ButtonPauseScreenRestart);
        var sure = Inactive(Obj("HomePressedScreen", null, canvas));
        Set(ui, "homePressedScreen", sure);
        BattleButton("RestartYesButton", sure, ui.ButtonHomePressedScreenYes);
        BattleButton("RestartNoButton", sure, ui.ButtonHomePressedScreenNo);
        var d4c = Inactive(Obj("Diamonds4CoinsPopup", null, canvas));
        Set(ui, "diamonds4CoinsPopup", d4c);
        // The yes button carries a Text child for its label.
        BattleText("Text", BattleButton("Button", d4c, ui.ButtonDiamond4CoinsPopupYes));
        BattleButton("Diamonds4CoinsCrossButton", d4c, ui.ButtonDiamonds4CoinsPopupCross);
        var offer = Inactive(Obj("InGameOfferScreen", null, canvas));
        Set(ui, "inGameOfferScreen", offer);
        BattleButton("OfferBowButton", offer, ui.ButtonInGameBowWatchVideo);
        BattleButton("OfferArrowButton", offer, ui.ButtonInGameArrowWatchVideo);
        BattleButton("OfferShieldButton", offer, ui.ButtonInGameShieldWatchVideo);
        BattleButton("OfferCloseButton", offer, ui.ButtonInGameOfferScreenX);
        // DiamondStore builds the store panel, with ButtonIAPDone as its done action, and UIMain
        // gets it as iAPPanel.
        Set(ui, "iAPPanel", DiamondStore(canvas, ui.ButtonIAPDone));
        var dontLike = Inactive(Obj("DontLikeAdsPopup", null, canvas));
        Set(ui, "dontLikeAdsPopup", dontLike);
        BattleButton("DontLikeAdsOkButton", dontLike, ui.ButtonDontLikeAdsOk);
        var back = Inactive(Obj("CampBack2MapScreen", null, canvas));
        Set(ui, "campBack2MapScreen", back);
        BattleButton("CampBack2MapYesButton", back, ui.ButtonCampBack2MapYes);
        BattleButton("CampBack2MapNoButton", back, ui.ButtonCampBack2MapNo);
        var lost = Inactive(Obj("ProgressLostScreen", null, canvas));
        Set(ui, "campFigtAgainProgressLostScreen", lost);
        BattleButton("ProgressLostYesButton", lost, ui.ButtonCampFightAgainProgressLostYes);
        BattleButton("ProgressLostNoButton", lost, ui.ButtonCampFightAgainProgressLostNo);
        var potion = Inactive(Obj("InGamePotionScreen", null, canvas));
        Set(ui, "inGamePotionScreen", potion);
        BattleButton("PotionVideoButton", potion, ui.ButtonInGamePotionWatchVideo);
        BattleButton("PotionCloseButton", potion, ui.ButtonInGamePotionScreenX);
        arraySizes["UIMain.inGameBowSprites"] = 6;
        arraySizes["UIMain.inGameArrowSprites"] = 2;
        arraySizes["UIMain.inGameShieldSprites"] = 2;
        arraySizes["UIMain.itemImages"] = 3;
        arraySizes["UIMain.itemSprites"] = Enum.GetValues(typeof(ItemType)).Length;
    }

    /// <summary>The speed that takes an arrow launched up-left at 45 degrees from one point to another.</summary>
    static float BattleShotSpeed(Vector3 from, Vector3 to)
    {
        // d is how far left the target lies and dy how far above the launch point. At 45 degrees
        // both velocity parts are v/√2, so the flight time is d·√2/v, and the fall over that time
        // gives d − dy = g·d²/v².
        float d = from.x - to.x, dy = to.y - from.y;
        // The result is real only while d > dy, meaning the target lies below the 45-degree line
        // from the launch point. With gravity.y = -9.81, spawn 0 to the feet has d = 8.1 and dy =
        // -1, so v = 8.1·√(9.81/9.1) ≈ 8.41; to the head, d = 8 and dy = 0.6, so v = 8·√(9.81/7.4)
        // ≈ 9.21.
        return d * Mathf.Sqrt(-Physics2D.gravity.y / (d - dy));
    }

    /// <summary>A body part of the player: it takes hits and falls in the ragdoll.</summary>
    static void BattlePart(string name, GameObject player, Vector3 local)
    {
        // Each part has a kinematic body and a trigger collider, so it reports arrow contacts
        // while staying where it is placed.
        var part = Obj(name, null, player, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
        part.transform.localPosition = local;
        part.GetComponent<Rigidbody2D>().isKinematic = true;
        part.GetComponent<BoxCollider2D>().isTrigger = true;
    }

    static Text BattleText(string name, GameObject parent) => Obj(name, null, parent, typeof(Text)).GetComponent<Text>();

    /// <summary>
    /// Builds an Image and Button object whose onClick calls the given method, which is what the
    /// host's button command then invokes.
    /// </summary>
    static GameObject BattleButton(string name, GameObject parent, UnityAction onClick)
    {
        var go = Obj(name, null, parent, typeof(Image), typeof(Button));
        go.GetComponent<Button>().onClick.AddListener(onClick);
        return go;
    }

    /// <summary>The player's bow in one pull stage, holding the nocked arrow and the right arm.</summary>
    static GameObject BattleBow(string name)
    {
        // Used both for the bow prefabs and for GameManager's own bow; each bow is a root object
        // with a kinematic body at battleBowPos.
        var bow = Obj(name, null, null, typeof(SpriteRenderer), typeof(Rigidbody2D));
        bow.transform.position = battleBowPos;
        bow.GetComponent<Rigidbody2D>().isKinematic = true;
        var arrow = Obj("Arrow", null, bow, typeof(SpriteRenderer));
        // The nocked arrow sits 0.1 right of the bow, the same point where BattlePlayerArrow
        // starts a flying arrow.
        arrow.transform.localPosition = new Vector3(0.1f, 0f, 0f);
        // The fire and strong effects start hidden under the nocked arrow.
        Inactive(Obj("fireAnim", null, arrow, typeof(AudioSource)));
        Inactive(Obj("strongAnim", null, arrow));
        // The right-arm pieces are children of the bow, so they follow its transform.
        foreach (var part in new[] { "upperArmRight", "lowerArmRight", "handRight" }) Obj(part, null, bow, typeof(SpriteRenderer));
        return bow;
    }

    /// <summary>
    /// Called once for each arrow built, so every arrow gets a blood prefab of its own.
    /// </summary>
    static GameObject BattleBlood() => Engine.Prefab(() => Obj("blood", "BloodPS", null, typeof(ParticleSystem)));

    static GameObject BattlePlayerArrow()
    {
        // A player arrow is tagged Arrow, and its body is left non-kinematic, unlike the parts it
        // hits; its trigger collider reports contacts without bouncing.
        var arrow = Obj("arrow", "Arrow", null, typeof(SpriteRenderer), typeof(AudioSource), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(ArrowMovement));
        arrow.transform.position = battleBowPos + new Vector3(0.1f, 0f, 0f);
        arrow.GetComponent<BoxCollider2D>().isTrigger = true;
        var tip = Obj("tip", null, arrow);
        // The tip lies half a unit ahead along +x, the way player arrows point.
        tip.transform.localPosition = new Vector3(0.5f, 0f, 0f);
        Set(arrow.GetComponent<ArrowMovement>(), "tipOfArrow", tip.transform);
        Set(arrow.GetComponent<ArrowMovement>(), "bloodParticleSystem", BattleBlood());
        return arrow;
    }

    static GameObject BattleEnemyArrow(bool thrown)
    {
        var arrow = Obj("enemyArrow", "EnemyArrow", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(EnemyArrowMovement));
        arrow.GetComponent<BoxCollider2D>().isTrigger = true;
        var tip = Obj("tip", null, arrow);
        // Enemy arrows point the other way, so their tip sits at -0.5 on x.
        tip.transform.localPosition = new Vector3(-0.5f, 0f, 0f);
        var eam = arrow.GetComponent<EnemyArrowMovement>();
        eam.isThrown = thrown;
        Set(eam, "tipOfArrow", tip.transform);
        Set(eam, "bloodParticleSystem", BattleBlood());
        return arrow;
    }

    /// <summary>
    /// A ground enemy: its head has no Rigidbody2D, so hits on it reach EnemyBehaviour on the
    /// enemy's body; body and legs carry their own. Armoured kinds wear a helmet on the head.
    /// </summary>
    static GameObject BattleEnemy(EnemyType type, bool helmet)
    {
        // The root is tagged Enemy, and its kinematic body stays where it spawns unless code moves
        // it.
        var enemy = Obj("enemy", "Enemy", null, typeof(Rigidbody2D), typeof(EnemyBehaviour));
        enemy.GetComponent<Rigidbody2D>().isKinematic = true;
        var head = Obj("head", null, enemy, typeof(SpriteRenderer), typeof(CircleCollider2D));
        head.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        head.GetComponent<CircleCollider2D>().isTrigger = true;
        if (helmet)
        {
            // A helmet has its own kinematic body, so contacts with it belong to the helmet and
            // not to the enemy's root body.
            var h = Obj("helmet", "Helmet", head, typeof(SpriteRenderer), typeof(PolygonCollider2D), typeof(Rigidbody2D));
            h.GetComponent<Rigidbody2D>().isKinematic = true;
            h.GetComponent<PolygonCollider2D>().isTrigger = true;
        }
        foreach (var part in new[] { "body", "legs" })
        {
            var p = Obj(part, null, enemy, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
            // The body sits 0.8 up and the legs at the root, the same heights as the player's
            // parts.
            p.transform.localPosition = new Vector3(0f, part == "body" ? 0.8f : 0f, 0f);
            p.GetComponent<BoxCollider2D>().isTrigger = true;
            p.GetComponent<Rigidbody2D>().isKinematic = true;
        }
        Obj("bow", "EnemyBow", enemy, typeof(SpriteRenderer));
        var place = Obj("arrowPlace", null, enemy);
        // This is the offset BattleSingleMain adds to each spawn point when it works out the shot
        // speeds, so the speeds hold only while the two match.
        place.transform.localPosition = battleEnemyBow;
        Inactive(Obj("headshotText", null, enemy, typeof(TextMesh)));
        var eb = enemy.GetComponent<EnemyBehaviour>();
        Set(eb, "type", type);
        Set(eb, "arrowPlace", place.transform);
        // Each enemy gets its own arrow prefab, built with isThrown false.
        Set(eb, "enemyArrowPrefab", Engine.Prefab(() => BattleEnemyArrow(false)));
        return enemy;
    }

    /// <summary>The dragon: head and flame have no bodies of their own, so their contacts reach DragonBehaviour.</summary>
    static GameObject BattleDragon()
    {
        // Tagged Enemy like the ground enemies; the dragon starts at (4.5, 0.5).
        var dragon = Obj("Dragon1", "Enemy", null, typeof(Rigidbody2D), typeof(Animator), typeof(DragonBehaviour));
        dragon.transform.position = new Vector3(4.5f, 0.5f, 0f);
        dragon.GetComponent<Rigidbody2D>().isKinematic = true;
        Obj("head", null, dragon, typeof(SpriteRenderer), typeof(CircleCollider2D)).GetComponent<CircleCollider2D>().isTrigger = true;
        var body = Obj("body", null, dragon, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
        body.GetComponent<Rigidbody2D>().isKinematic = true;
        // The flame starts hidden; DragonBehaviour gets it through its fire field, and its trigger
        // collider reports what it touches once shown.
        var fire = Inactive(Obj("fire", null, dragon, typeof(ParticleSystem), typeof(BoxCollider2D)));
        fire.GetComponent<BoxCollider2D>().isTrigger = true;
        Set(dragon.GetComponent<DragonBehaviour>(), "fire", fire);
        return dragon;
    }

    /// <summary>A gift that drops above the enemies; coin cases have their countdown "timer".</summary>
    static GameObject BattleGift(string tag, bool coinCase)
    {
        // The name and tag are the same string, so HealthPotion, CoinCase and the other tags above
        // also name the objects.
        var gift = Obj(tag, tag, null, typeof(SpriteRenderer), typeof(PolygonCollider2D), typeof(Rigidbody2D));
        gift.GetComponent<Rigidbody2D>().isKinematic = true;
        gift.GetComponent<PolygonCollider2D>().isTrigger = true;
        if (coinCase) Obj("timer", null, gift, typeof(TextMesh));
        return gift;
    }
}
