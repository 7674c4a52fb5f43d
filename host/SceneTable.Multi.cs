/*
 * Builds the two scenes of the online match, Lobby and MultiMain, as object trees. Set fills the
 * named fields of LobyPhoton and MultiGameContPhoton with these objects, and each name matches one
 * of the script's serialized fields. Buttons come from Btn, which hooks each click to a handler on
 * a script already created, so each script object is built before its buttons. Popups and signs
 * that the scripts show later start inactive. The arraySizes entries give the lengths of sprite
 * arrays that the scene does not fill.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneTable
{
    /// <summary>The two-player lobby and match.</summary>
    static partial void MultiScenes()
    {
        Scene("Lobby", () =>
        {
            // The lobby script and its PhotonView share the root object, and every lobby element
            // is created under it, so ui is that same object.
            var loby = Obj("LobyPhoton", null, null, typeof(PhotonView), typeof(LobyPhoton)).GetComponent<LobyPhoton>();
            var ui = loby.gameObject;
            Set(loby, "faceLoginButton", Btn("FaceLoginButton", ui, loby.ButtonFacebookLogin));
            Set(loby, "faceLogoutButton", Btn("FaceLogoutButton", ui, loby.ButtonFacebookLogout));
            Btn("HomeButton", ui, loby.ButtonHome);
            // The invite popup starts hidden, and its Yes and No buttons are its children, so they
            // appear only together with it.
            var invite = Inactive(Obj("InvitePopup", null, ui));
            Set(loby, "invitePopup", invite);
            Set(loby, "inviteText", Obj("InviteText", null, invite, typeof(Text)).GetComponent<Text>());
            Btn("YesButton", invite, loby.ButtonInvitePopupYes);
            Btn("NoButton", invite, loby.ButtonInvitePopupNo);
            var declined = Inactive(Obj("InviteDeclinedPopup", null, ui));
            Set(loby, "inviteDeclinedPopup", declined);
            Set(loby, "inviteDeclinedText", Obj("InviteDeclinedText", null, declined, typeof(Text)).GetComponent<Text>());
            Btn("OkButton", declined, loby.ButtonDeclinedPopupOk);
            Set(loby, "quickStatusText", Obj("QuickStatusText", null, ui, typeof(Text)).GetComponent<Text>());
            Set(loby, "friendStatusText", Obj("FriendStatusText", null, ui, typeof(Text)).GetComponent<Text>());
            // Inactive is wrapped around the object before GetComponent, so it hands back the same
            // object, and the hint text starts hidden.
            Set(loby, "howtoSeeFriendsText", Inactive(Obj("HowtoSeeFriendsText", null, ui, typeof(Text))).GetComponent<Text>());
            Set(loby, "ScrollContentTransform", (RectTransform)Obj("ScrollContent", null, ui).transform);
            var enterName = Obj("EnterName", null, ui);
            Set(loby, "enterName", enterName);
            Set(loby, "userNameIField", Obj("UserNameInput", null, enterName, typeof(InputField)).GetComponent<InputField>());
            Btn("PlayButton", enterName, loby.ButtonCreateOrJoinRoom);
            Set(loby, "loadingAnim", Inactive(Obj("LoadingAnim", null, ui)));
            // The friend row is a prefab kept out of the scene: a FaceFriend root with NameText,
            // StatusText and Button as direct children, in that order.
            Set(loby, "FaceFriendPrefab", Engine.Prefab(() =>
            {
                var row = new GameObject("FaceFriend");
                new GameObject("NameText").AddComponent<Text>().transform.SetParent(row.transform, false);
                new GameObject("StatusText").AddComponent<Text>().transform.SetParent(row.transform, false);
                var button = new GameObject("Button");
                button.AddComponent<Image>();
                button.AddComponent<Button>();
                button.transform.SetParent(row.transform, false);
                return row;
            }));
        });

        Scene("MultiMain", () =>
        {
            var cont = Obj("MultiGameCont", null, null, typeof(MultiGameContPhoton)).GetComponent<MultiGameContPhoton>();
            Set(cont, "serializer", Obj("MultiSerializer", null, null, typeof(PhotonView), typeof(MultiSerializerScript)).GetComponent<MultiSerializerScript>());
            // Both figures are built by the same loop. Only the player is tagged Player, and only
            // the enemy gets helmet and armor renderers, which EnemyCurrentItemsListReceived later
            // sets.
            foreach (string side in new[] { "Player", "Enemy" })
            {
                // a figure: head above the body, legs below, the bow held towards the other side
                var figure = Obj(side, side == "Player" ? "Player" : null);
                // MultiGameContPhoton looks up the child names head, body and legs with
                // Transform.Find for hit tests and bot aiming, so renaming them breaks both.
                var head = Obj("head", null, figure);
                head.transform.localPosition = new Vector3(0f, 1.2f, 0f);
                var body = Obj("body", null, figure);
                Obj("legs", null, figure).transform.localPosition = new Vector3(0f, -1f, 0f);
                var bow = Obj("bow", null, figure, typeof(SpriteRenderer));
                // The bow sits 0.6 towards the middle. The player's is at +0.6 and the enemy's at
                // -0.6, since the enemy is placed at the mirrored x.
                bow.transform.localPosition = new Vector3(side == "Player" ? 0.6f : -0.6f, 0.3f, 0f);
                // The field names follow the side, giving player and playerBowSR, or enemy and
                // enemyBowSR.
                string field = side == "Player" ? "player" : "enemy";
                Set(cont, field, figure.transform);
                Set(cont, field + "BowSR", bow.GetComponent<SpriteRenderer>());
                if (side == "Player") continue;
                Set(cont, "enemyHelmetSR", Obj("helmet", null, head, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
                Set(cont, "enemyArmorSR", Obj("armor", null, body, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            }
            // The template arrow is kinematic. Shoot makes each copy dynamic before it applies the
            // impulse.
            Set(cont, "arrowPrefab", Engine.Prefab(() =>
            {
                var arrow = new GameObject("Arrow");
                arrow.AddComponent<SpriteRenderer>();
                arrow.AddComponent<Rigidbody2D>().isKinematic = true;
                return arrow;
            }));
            var canvas = Obj("Canvas");
            Set(cont, "playerNameText", Obj("PlayerNameText", null, canvas, typeof(Text)).GetComponent<Text>());
            Set(cont, "enemyNameText", Obj("EnemyNameText", null, canvas, typeof(Text)).GetComponent<Text>());
            // The game over screen starts hidden; StartRound hides it again at every round, and
            // RoundOver shows it.
            var over = Inactive(Obj("GameOverScreen", null, canvas));
            Set(cont, "gameOverScreen", over);
            Set(cont, "scoreText", Obj("ScoreText", null, over, typeof(Text)).GetComponent<Text>());
            Set(cont, "winSign", Obj("WinSign", null, over));
            Set(cont, "loseSign", Obj("LoseSign", null, over));
            // Both signs start hidden. ReceivedRematchRPC shows one of them, depending on whether
            // the other side accepted or left.
            Set(cont, "enemyRematchSign", Inactive(Obj("EnemyRematchSign", null, over)));
            Set(cont, "enemyLeftSign", Inactive(Obj("EnemyLeftSign", null, over)));
            // The rematch button is stored so that ReceivedRematchRPC(false) can disable it once
            // the other side has left.
            Set(cont, "rematchButton", Btn("RematchButton", over, cont.ButtonRematch));
            Btn("HomeButton", over, cont.ButtonHome);
        });
        // Five bow sprites, one for each pull state 0 to 4 that BowPull and BowPullEnemy use as an
        // index.
        arraySizes["MultiGameContPhoton.bowPullSprites"] = 5;
        // EnemyCurrentItemsListReceived indexes these arrays with items[1] and items[2], so helmet
        // values must stay below 15 and armor values below 11.
        arraySizes["MultiGameContPhoton.helmetSprites"] = 15;
        arraySizes["MultiGameContPhoton.armorSprites"] = 11;
    }

    /// <summary>A button (with its image) whose click runs the script's handler, as wired in the scene.</summary>
    static Button Btn(string name, GameObject parent, UnityAction onClick)
    {
        // The listener is added when the scene is built. The Button is returned so that callers
        // can store it in a field.
        var b = Obj(name, null, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        b.onClick.AddListener(onClick);
        return b;
    }
}
