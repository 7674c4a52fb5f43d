/*
 * Builds the Tutorial and Training scenes from shared range pieces. These are a player on the left
 * with head, body and legs hit parts, a bow pose, an inactive shield and shield timer, and arrow
 * prefabs. RangePrefab wraps each prefab builder: it takes the result out of built and passes
 * every script in it to Fill, so objects kept only as prefabs also get their references completed.
 * The tutorial manager also gets an enemy prefab that carries its own arrow prefab, and that arrow
 * carries a blood prefab. The training manager gets a target tagged Enemy whose parts have the
 * training hit scripts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial and the training range: the player at the left with head, body and legs, his bow
/// and shield, the arrows; the tutorial's popups, enemy and buttons; the range's target.
/// </summary>
public static partial class SceneTable
{
    static partial void TutorialScenes()
    {
        Scene("Tutorial", () =>
        {
            // The player is created first so that it can be stored on the tutorial manager.
            var player = RangePlayer();
            var tm = Obj("TutorialManager", null, null, typeof(TutorialManager)).GetComponent<TutorialManager>();
            Set(tm, "player", player);
            Set(tm, "playerBow", RangeBow("PlayerBow"));
            Set(tm, "arrowPrefab", RangeArrow(typeof(TutorialArrow), "TutorialArrow"));
            Set(tm, "shield", RangeShield());
            Set(tm, "shieldTimer", RangeShieldTimer());
            Set(tm, "enemyPrefab", TutorialEnemyPrefab());
            // The enemy spawns on the right at x = 6, level with the player's feet at y = -1.5.
            var spawn = Obj("EnemySpawnPoint");
            spawn.transform.position = new Vector3(6f, -1.5f, 0f);
            Set(tm, "enemySpawnPoint", spawn.transform);
            // The overlay and both popups are children of the manager. popupReady starts hidden
            // and holds the StartRealBattle button.
            Set(tm, "overlayUI", Obj("overlayUI", null, tm.gameObject));
            Set(tm, "popupLeft", Obj("popupLeft", null, tm.gameObject));
            var ready = Inactive(Obj("popupReady", null, tm.gameObject));
            Set(tm, "popupReady", ready);

            var ui = Obj("UITutorial", null, null, typeof(UITutorial)).GetComponent<UITutorial>();
            var pause = Inactive(Obj("pauseScreen", null, ui.gameObject));
            Set(ui, "pauseScreen", pause);
            // Pause sits on the UI root. Resume and Home are inside the hidden pause screen, so
            // they appear only while it is shown.
            RangeButton("PauseButton", ui.gameObject, ui.ButtonPause);
            RangeButton("ResumeButton", pause, ui.ButtonPauseScreenResume);
            RangeButton("HomeButton", pause, ui.ButtonPauseScreenHome);
            RangeButton("StartRealBattleButton", ready, ui.ButtonStartRealBattle);
        });

        // Each array gets one sprite per enum value, so adding a BowType value grows bowSprites to
        // match.
        arraySizes["TrainingManager.bowSprites"] = Enum.GetValues(typeof(BowType)).Length;
        arraySizes["TrainingManager.helmetSprites"] = Enum.GetValues(typeof(HelmetType)).Length;
        arraySizes["TrainingManager.armorSprites"] = Enum.GetValues(typeof(ArmorType)).Length;
        arraySizes["TrainingManager.shieldSprites"] = Enum.GetValues(typeof(ShieldType)).Length;
        Scene("Training", () =>
        {
            var player = RangePlayer();
            var tm = Obj("TrainingManager", null, null, typeof(TrainingManager)).GetComponent<TrainingManager>();
            // Training puts helmet and armor renderers under the player's head and body, found by
            // the names RangePlayer gave them.
            Set(tm, "playerHelmetSR", Obj("helmet", null, player.transform.Find("head").gameObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            Set(tm, "playerArmorSR", Obj("armor", null, player.transform.Find("body").gameObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            Set(tm, "playerBow", RangeBow("PlayerBow"));
            Set(tm, "arrowPrefab", RangeArrow(typeof(ArrowMovementTraining), "TrainingArrow"));
            var shield = RangeShield();
            Set(tm, "shield", shield);
            // The shield's SpriteRenderer is stored separately so the manager can change its look.
            Set(tm, "shieldSR", shield.GetComponent<SpriteRenderer>());
            Set(tm, "shieldTimer", RangeShieldTimer());
            RangeButton("PauseButton", tm.gameObject, tm.ButtonPause);
            RangeButton("BackButton", tm.gameObject, tm.ButtonBack);

            // The target stands on the right at x = 5, and its hit parts carry the training
            // scripts.
            var target = Obj("Target", "Enemy");
            target.transform.position = new Vector3(5f, -1.5f, 0f);
            RangePart("head", target, 1.6f, typeof(HeadScriptTraining));
            RangePart("body", target, 0.8f, typeof(BodyScriptTraining));
            RangePart("legs", target, 0f, typeof(LegScriptTraining));
        });
    }

    /// <summary>The player at the left, tagged Player, with head, body and legs that arrows hit.</summary>
    static GameObject RangePlayer()
    {
        // The player stands on the left at (-6, -1.5); its parts carry no scripts.
        var player = Obj("Player", "Player");
        player.transform.position = new Vector3(-6f, -1.5f, 0f);
        RangePart("head", player, 1.6f);
        RangePart("body", player, 0.8f);
        RangePart("legs", player, 0f);
        return player;
    }

    /// <summary>
    /// Each part is a trigger BoxCollider2D on a kinematic Rigidbody2D at local height y (head 1.6,
    /// body 0.8, legs 0). Any extra scripts are added to the part, as with HeadScriptTraining on
    /// the training head.
    /// </summary>
    static GameObject RangePart(string name, GameObject parent, float y, params Type[] scripts)
    {
        var part = Obj(name, null, parent, typeof(BoxCollider2D), typeof(Rigidbody2D));
        part.transform.localPosition = new Vector3(0f, y, 0f);
        part.GetComponent<BoxCollider2D>().isTrigger = true;
        part.GetComponent<Rigidbody2D>().isKinematic = true;
        foreach (var s in scripts) part.AddComponent(s);
        return part;
    }

    /// <summary>A bow pose: the parts the managers hide while an arrow is nocked, and the arrow with its flame and strong looks.</summary>
    static GameObject RangeBow(string name)
    {
        var bow = Obj(name, null, null, typeof(SpriteRenderer));
        // The bow is placed in world space just right of the player, at (-5.6, -0.6).
        bow.transform.position = new Vector3(-5.6f, -0.6f, 0f);
        // The right-arm parts are children of the bow, so they turn with it.
        foreach (var part in new[] { "upperArmRight", "lowerArmRight", "handRight" }) Obj(part, null, bow, typeof(SpriteRenderer));
        var arrow = Obj("Arrow", null, bow, typeof(SpriteRenderer));
        arrow.transform.localPosition = new Vector3(0.1f, 0f, 0f);
        // fireAnim carries an AudioSource. Both looks start inactive.
        Inactive(Obj("fireAnim", null, arrow, typeof(AudioSource)));
        Inactive(Obj("strongAnim", null, arrow));
        return bow;
    }

    static GameObject RangeShield()
    {
        // The shield is tagged Shield, has a trigger circle collider, and sits between the player
        // and the middle at x = -4.8.
        var shield = Obj("shield", "Shield", null, typeof(CircleCollider2D), typeof(SpriteRenderer));
        shield.transform.position = new Vector3(-4.8f, -0.5f, 0f);
        shield.GetComponent<CircleCollider2D>().isTrigger = true;
        return Inactive(shield);
    }

    /// <summary>
    /// The timer object carries both a Text and ShieldTimer, and it starts inactive.
    /// </summary>
    static GameObject RangeShieldTimer() => Inactive(Obj("shieldTimer", null, null, typeof(Text), typeof(ShieldTimer)));

    static void RangeButton(string name, GameObject parent, UnityEngine.Events.UnityAction click)
    {
        // Hooks the click to the handler and discards the object, since no script needs a
        // reference to these buttons.
        Obj(name, null, parent, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(click);
    }

    /// <summary>A prefab kept out of the scene, its blank references filled as prefab parts too.</summary>
    static GameObject RangePrefab(Func<GameObject> build) => Engine.Prefab(() =>
    {
        // The object is removed from built before it is filled, so it is kept out of the scene's
        // own list.
        var go = build();
        built.Remove(go);
        // Passing true includes inactive children, so scripts on hidden parts are filled as well.
        foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(true)) Fill(c);
        return go;
    });

    /// <summary>A flying arrow (tagged Arrow, light as the scripts' path formula assumes) with its script.</summary>
    static GameObject RangeArrow(Type script, string name, string tag = "Arrow") => RangePrefab(() =>
    {
        // The tag defaults to Arrow. The tutorial enemy's arrow passes EnemyArrow instead.
        var arrow = Obj(name, tag, null, typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(SpriteRenderer), script);
        arrow.transform.position = new Vector3(-5.5f, -0.6f, 0f);
        arrow.GetComponent<BoxCollider2D>().isTrigger = true;
        // The mass is set on the prefab, so every copy gets it.
        arrow.GetComponent<Rigidbody2D>().mass = 0.0347f;
        return arrow;
    });

    /// <summary>The tutorial's enemy: tagged Enemy, head (with its script), body and legs, the headshot text and its arrow.</summary>
    static GameObject TutorialEnemyPrefab()
    {
        // The enemy arrow is built first so it can be stored on the enemy prefab. Its blood prefab
        // is set on it before that.
        var enemyArrow = RangeArrow(typeof(TutorialEnemyArrow), "EnemyArrow", "EnemyArrow");
        Set(enemyArrow.GetComponent<TutorialEnemyArrow>(), "bloodParticleSystem", RangePrefab(() => Obj("blood", null, null, typeof(ParticleSystem))));
        return RangePrefab(() =>
        {
            var enemy = Obj("TutorialEnemy", "Enemy", null, typeof(TutorialEnemy));
            RangePart("head", enemy, 1.6f, typeof(TutorialHeadScript));
            RangePart("body", enemy, 0.8f);
            RangePart("legs", enemy, 0f, typeof(TutorialLegScript));
            // The headshot text starts hidden.
            Inactive(Obj("headshotText", null, enemy, typeof(TextMesh))).GetComponent<TextMesh>().text = "HEADSHOT";
            var place = Obj("arrowPlace", null, enemy);
            // The enemy's arrows start from arrowPlace, 0.4 left of the enemy's origin and 1 up.
            place.transform.localPosition = new Vector3(-0.4f, 1f, 0f);
            Set(enemy.GetComponent<TutorialEnemy>(), "arrowPlace", place.transform);
            Set(enemy.GetComponent<TutorialEnemy>(), "enemyArrowPrefab", enemyArrow);
            return enemy;
        });
    }
}
