/*
 * Drives the two-player mode end to end, from the lobby to the MultiMain match, with friends' chat
 * clients and remote Photon players driven from the test itself. A Friend pairs a chat client that
 * records incoming private messages with a remote player on the Photon server. The helpers advance
 * the engine in 0.1 s steps and pump a friend's chat between steps so that messages can travel
 * both ways. Each test opens the lobby first, because sign-in, the friend list, invitations and
 * quick play all start there. It then checks scene changes, sent RPCs, serialized bow states and
 * saved stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The two-player mode: the lobby (Photon, chat, Facebook) and the match in MultiMain.</summary>
public class MultiTests : GameTest
{
    /// <summary>
    /// The local user's id: after the Facebook login the lobby must show it as
    /// PhotonNetwork.playerName, and friends send their private chat messages to it.
    /// </summary>
    const string Me = "100000000000001";

    /// <summary>A Facebook friend who plays: a chat client and a player on the Photon server.</summary>
    sealed class Friend : IChatClientListener
    {
        /// <summary>
        /// Connected in the constructor; tests also send the friend's replies ("decline," or
        /// "invite,&lt;room&gt;") through it.
        /// </summary>
        public readonly ChatClient Chat;
        /// <summary>
        /// Used to create or join rooms and to send RPCs as this friend.
        /// </summary>
        public readonly RemotePlayer Photon;
        /// <summary>
        /// Only the private messages from others, in arrival order; tests compare it with the exact
        /// protocol strings the lobby sends.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Registers the friend with Facebook and Photon before connecting to chat, so the lobby
        /// can later find the friend and read the chat status.
        /// </summary>
        public Friend(string id, string name)
        {
            FB.StandIn.AddFriend(id, name);
            Photon = PhotonCloud.AddRemotePlayer(id);
            Chat = new ChatClient(this);
            Chat.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "1.0", new AuthenticationValues { UserId = id });
            // One Service call runs the connect at once; after this the friend is pumped by Run.
            Chat.Service();
        }
        public void DebugReturn(DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
        /// <summary>
        /// A private message can be echoed back to its sender, so the friend's own messages are
        /// skipped and Messages holds only what the lobby sent.
        /// </summary>
        public void OnPrivateMessage(string sender, object message, string channelName) { if (sender != Chat.UserId) Messages.Add((string)message); }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
    }

    /// <summary>
    /// Each 0.1 s step runs the engine and then services the friend's chat, so a reply sent in one
    /// step is seen by the lobby in a later one. Without a friend this is the same as Engine.Run in
    /// small steps.
    /// </summary>
    void Run(float seconds, Friend f = null)
    {
        for (float t = 0; t < seconds; t += 0.1f) { Engine.Run(0.1f); f?.Chat.Service(); }
    }

    /// <summary>
    /// Waits out the splash before loading the Lobby scene, then gives it a second to connect and
    /// build the friend list.
    /// </summary>
    void OpenLobby() { Do("wait 3.5\nscene Lobby\nwait 1"); }

    /// <summary>
    /// Matches a friend-list row by its NameText label; First throws when no row has that name,
    /// which fails the test.
    /// </summary>
    Transform Row(string name) =>
        GameObject.Find("ScrollContent").transform.Cast<Transform>().First(r => r.Find("NameText").GetComponent<Text>().text == name);

    static string Status(Transform row) => row.Find("StatusText").GetComponent<Text>().text;

    /// <summary>
    /// Filters every RPC the local client has sent so far, across the whole test, by method name.
    /// </summary>
    static IEnumerable<SentRpc> Sent(string method) => PhotonCloud.SentRpcs.Where(r => r.Method == method);

    /// <summary>Quick game with the name typed, and another player who joins the room: both load the match.</summary>
    RemotePlayer EnterMatch(string myName = "Robin")
    {
        OpenLobby();
        var rival = PhotonCloud.AddRemotePlayer("Rival");
        Do("type UserNameInput " + myName + "\nbutton PlayButton\nwait 1");
        Assert.True(rival.JoinRandomRoom());
        Engine.Run(3f);
        Assert.Equal("MultiMain", SceneManager.GetActiveScene().name);
        return rival;
    }

    /// <summary>Drags back from a point and lets go so that the arrow's arc passes through the target.</summary>
    void ShootAt(Vector3 target)
    {
        // The arc starts at the bow, not at the player's centre.
        Vector3 bow = GameObject.Find("Player").transform.Find("bow").position;
        // A launch speed of 30 and gravity of 9.81 are assumed here; dx and dy are the offsets
        // from the bow to the target.
        float v = 30f, g = 9.81f, dx = target.x - bow.x, dy = target.y - bow.y;
        // Solves the projectile equation for the launch angle with the lower root, the flatter of
        // the two arcs. Example: dx = 12, dy = 0 gives a numerator of 900 − √(810000 − 13858.4) ≈
        // 7.73 over 117.72, so about 3.8 degrees.
        float a = Mathf.Atan2(v * v - Mathf.Sqrt(v * v * v * v - g * (g * dx * dx + 2f * dy * v * v)), g * dx);
        var start = new Vector2(-3f, 0f);
        // The drag goes 2 units from the start point in the opposite direction to the aim, like a
        // slingshot pulled back.
        var end = start - new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 2f;
        // Each press and release needs its own frame so the input is read before the next event.
        Engine.MousePress(start); Engine.Frame();
        Engine.MouseDrag(end); Engine.Run(0.3f);
        Engine.MouseRelease(end); Engine.Frame();
        // Gives the arrow time to fly and hit before the caller checks the result.
        Engine.Run(1.5f);
    }

    /// <summary>
    /// The saved name must fill the name field, and the Facebook login must list friends by chat
    /// status: online can be invited, invisible reads IN GAME, and a friend without chat is
    /// OFFLINE.
    /// </summary>
    [Fact]
    public void LobbySignsInListsFriendsWithTheirChatStatusAndKeepsTheName()
    {
        Do("wait 3.5\npref MultiPlayerName Robin");
        var ann = new Friend("200", "Ann");
        FB.StandIn.AddFriend("300", "Bob");
        OpenLobby();
        Assert.Equal("Robin", GameObject.Find("UserNameInput").GetComponent<InputField>().text);
        Assert.True(PhotonNetwork.insideLobby);

        Do("button FaceLoginButton");
        Run(2f, ann);

        // The login makes the Facebook id the Photon player name.
        Assert.Equal(Me, PhotonNetwork.playerName);
        Assert.False(GameObject.Find("FaceLoginButton").GetComponent<Button>().enabled);
        Assert.True(GameObject.Find("FaceLogoutButton").GetComponent<Button>().enabled);
        Assert.Equal("ONLINE", Status(Row("Ann")));
        Assert.True(Row("Ann").Find("Button").GetComponent<Button>().enabled);
        Assert.Equal("OFFLINE", Status(Row("Bob")));
        Assert.False(Row("Bob").Find("Button").GetComponent<Button>().enabled);
        Assert.False(GameObject.Find("HowtoSeeFriendsText"));

        // An invisible chat status is what the lobby shows in yellow as IN GAME, with invites
        // turned off.
        ann.Chat.SetOnlineStatus(ChatUserStatus.Invisible);
        Run(0.5f, ann);
        Assert.Equal("IN GAME", Status(Row("Ann")));
        Assert.Equal(Color.yellow, Row("Ann").Find("StatusText").GetComponent<Text>().color);
        Assert.False(Row("Ann").Find("Button").GetComponent<Button>().enabled);

        // signed in, the disabled login button does nothing; signing out and in again lists the friends anew
        Do("button FaceLoginButton");
        Assert.Contains("error: FaceLoginButton is disabled", Log.ToString());
        Do("button FaceLogoutButton");
        ann.Chat.SetOnlineStatus(ChatUserStatus.Online);
        Run(0.5f, ann);
        Do("button FaceLoginButton");
        Run(2f, ann);
        // Two rows, not four: signing in again rebuilds the list rather than adding to it.
        Assert.Equal(2, GameObject.Find("ScrollContent").transform.childCount);
        Assert.Equal("ONLINE", Status(Row("Ann")));
        Assert.Equal("OFFLINE", Status(Row("Bob")));
    }

    /// <summary>
    /// Signs in while Photon is disconnected, then reconnects; the list must not get a second row
    /// for the same friend when the lobby is joined later.
    /// </summary>
    [Fact]
    public void ASignInBeforeTheLobbyIsReachedListsEachFriendOnce()
    {
        FB.StandIn.AddFriend("300", "Bob");
        OpenLobby();
        PhotonNetwork.Disconnect();
        Do("button FaceLoginButton\nwait 1");
        PhotonNetwork.ConnectUsingSettings("1.5.3");
        Engine.Run(2f);
        Assert.Equal(1, GameObject.Find("ScrollContent").transform.childCount);
        Assert.Equal("OFFLINE", Status(Row("Bob")));
    }

    [Fact]
    public void InviteSendsTheChatInviteADeclineShowsThePopupAndAnAcceptanceJoinsBoth()
    {
        var ann = new Friend("200", "Ann");
        var bob = new Friend("300", "Bob");
        OpenLobby();
        Do("button FaceLoginButton");
        Run(2f, ann);

        // Invoking onClick directly skips the Do button path and presses the row's invite button.
        Row("Ann").Find("Button").GetComponent<Button>().onClick.Invoke();
        Run(1f, ann);
        bob.Chat.Service();
        string room = PhotonNetwork.room.Name;
        // An invitation puts the inviter into a hidden room, which quick play cannot find.
        Assert.False(PhotonNetwork.room.IsVisible);
        // The invite is a private chat message in the form "invite,<room name>", and only the
        // invited friend gets it.
        Assert.Equal(new[] { "invite," + room }, ann.Messages);
        Assert.Empty(bob.Messages);
        Assert.Equal("Invitation sent", GameObject.Find("FriendStatusText").GetComponent<Text>().text);

        // A decline carries nothing after the comma; it must close the inviter's room and show the
        // popup.
        ann.Chat.SendPrivateMessage(Me, "decline,", true);
        Run(1f, ann);
        var popup = GameObject.Find("InviteDeclinedPopup");
        Assert.Equal("Ann declined your invitation.", popup.transform.Find("InviteDeclinedText").GetComponent<Text>().text);
        Assert.False(PhotonNetwork.inRoom);
        Do("button OkButton");
        Assert.False(popup.activeSelf);

        Row("Ann").Find("Button").GetComponent<Button>().onClick.Invoke();
        Run(1f, ann);
        // A new room is made for the second invite, so its name is read back from the last
        // message: "invite,X" split on the comma gives X.
        room = ann.Messages.Last().Split(',')[1];
        Assert.True(ann.Photon.JoinRoom(room));
        Run(1f, ann);
        // Once the friend joins, this client, as room owner, sends exactly one SetSyncLoadTime,
        // and both sides wait for that time before loading.
        Assert.Single(Sent("SetSyncLoadTime"));
        Run(2f, ann);

        Assert.Equal("MultiMain", SceneManager.GetActiveScene().name);
        Assert.Equal(room, PhotonNetwork.room.Name);
        // A friend match is never played against the bot.
        Assert.False(InventoryController.instance.MultiPlayWithBot);
    }

    [Fact]
    public void AfterADeclinedInvitationPlayJoinsAWaitingRoom()
    {
        var ann = new Friend("200", "Ann");
        OpenLobby();
        Do("button FaceLoginButton");
        Run(2f, ann);
        Row("Ann").Find("Button").GetComponent<Button>().onClick.Invoke();
        Run(1f, ann);
        ann.Chat.SendPrivateMessage(Me, "decline,", true);
        Run(1f, ann);
        Do("button OkButton");
        // After the decline popup is closed the friend can be invited again.
        Assert.True(Row("Ann").Find("Button").GetComponent<Button>().enabled);

        var rival = PhotonCloud.AddRemotePlayer("Rival");
        // A visible two-seat room already waiting must be joined by Play instead of a new one
        // being made.
        Assert.True(rival.CreateRoom(null, new RoomOptions { IsVisible = true, MaxPlayers = 2 }));
        Do("button PlayButton\nwait 1");
        Assert.Same(rival.Room, PhotonNetwork.room);
    }

    [Fact]
    public void PlayCreatesARoomAndWhenNoOneComesTheMatchIsAgainstABot()
    {
        OpenLobby();
        Do("type UserNameInput Robin\nbutton PlayButton\nwait 1");
        Assert.Equal("Robin", EncryptedPlayerPrefs.GetString("MultiPlayerName", ""));
        Assert.True(GameObject.Find("LoadingAnim").activeSelf);
        Assert.True(PhotonNetwork.room.IsVisible);
        Engine.Run(14f);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);

        Engine.Run(6f);

        var inventory = InventoryController.instance;
        Assert.Equal("MultiMain", SceneManager.GetActiveScene().name);
        Assert.True(inventory.MultiPlayWithBot);
        // The room is closed so nobody can join a bot match.
        Assert.False(PhotonNetwork.room.IsOpen);
        // The bot never takes a name equal to one of the names still left for bots.
        Assert.DoesNotContain(inventory.MultiEnemyName, inventory.MultiAvailableBotNames);
        Assert.Equal(5, inventory.MultiBotItems.Length);
        // Each of the five bot item slots is paired with its count of choices, and the item must
        // be below it; for example, the fourth slot allows only 0 or 1.
        Assert.All(inventory.MultiBotItems.Zip(new[] { 6, 6, 6, 2, 3 }), p => Assert.InRange(p.First, 0, p.Second - 1));
        Assert.Equal("Robin", GameObject.Find("PlayerNameText").GetComponent<Text>().text);
        Assert.Equal(inventory.MultiEnemyName, GameObject.Find("EnemyNameText").GetComponent<Text>().text);

        // the bot pulls its bow and shoots at the player until it hits
        for (int i = 0; i < 60 && !Live<MultiGameContPhoton>().IsGameOver; i++) Engine.Run(1f);
        Assert.True(Live<MultiGameContPhoton>().IsGameOver);
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("MultiTotalDeaths", 0));
        Assert.True(GameObject.Find("LoseSign").activeSelf);
        // A bot match is played locally, so nothing is sent as an RPC.
        Assert.Empty(PhotonCloud.SentRpcs);
    }

    [Fact]
    public void MatchExchangesPlacesNamesItemsAndBowStatesAndAKillEndsTheRoundForBoth()
    {
        var rival = EnterMatch();
        Assert.True(PhotonNetwork.isMessageQueueRunning);
        // On load the client must send its five item choices, all 0 by default, and ask the other
        // side for its place and name.
        Assert.Equal(new object[] { new[] { 0, 0, 0, 0, 0 } }, Sent("CurrentItems").Single().Args);
        Assert.Single(Sent("PosAndNameReqReceived"));

        // The rival answers with the same set of RPCs the local client sent.
        rival.RpcToScene("PosAndNameReqReceived");
        rival.RpcToScene("SetEnemyStartPosition", new Vector3(-6f, -1f, 0f));
        rival.RpcToScene("SetEnemyName", "Rival");
        rival.RpcToScene("CurrentItems", new[] { 1, 2, 3, 0, 1 });
        // Two frames let the RPCs be handled before the checks.
        Engine.Frame(2);

        // Our own place is sent as the rival's enemy start position, and our name as the enemy
        // name.
        Assert.Equal(GameObject.Find("Player").transform.position, (Vector3)Sent("SetEnemyStartPosition").Single().Args[0]);
        Assert.Equal("Robin", Sent("SetEnemyName").Single().Args[0]);
        var enemy = GameObject.Find("Enemy").transform;
        // The enemy is mirrored on x: the rival's (-6, -1, 0) puts the enemy at (6, -1, 0).
        Assert.Equal(new Vector3(6f, -1f, 0f), enemy.position);
        Assert.Equal("Rival", GameObject.Find("EnemyNameText").GetComponent<Text>().text);
        // The rival's items pick the enemy's sprites; here the helmet sprite follows the second
        // entry, 2.
        Assert.Equal("helmetSprites2", enemy.Find("head/helmet").GetComponent<SpriteRenderer>().sprite.name);

        // Bow states travel through the serializer view's stream, not through RPCs.
        int view = GameObject.Find("MultiSerializer").GetComponent<PhotonView>().viewID;
        // A serialized byte 3 from the rival must show the enemy bow as pull sprite 3.
        rival.Serialize(view, (byte)3);
        Engine.Frame(2);
        Assert.Equal("bowPullSprites3", enemy.Find("bow").GetComponent<SpriteRenderer>().sprite.name);

        ShootAt(enemy.Find("head").position);

        // Releasing the shot writes bow state 4 to the same view.
        Assert.Contains(PhotonCloud.Written, w => w.ViewID == view && w.Values[0] is byte b && b == 4);
        // A head hit ends the round: exactly one PlayerKilled is sent and this side wins.
        Assert.Single(Sent("PlayerKilled"));
        Assert.True(Live<MultiGameContPhoton>().IsGameOver);
        Assert.True(GameObject.Find("WinSign").activeSelf);
        Assert.Equal("1 - 0", GameObject.Find("ScoreText").GetComponent<Text>().text);
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("MultiTotalKills", 0));
        // One kill is also reported to both Play Games leaderboards: the kill count is 1 and the
        // other board is expected at 100.
        Assert.Equal(1, PlayGamesPlatform.Scores["YOUR_MULTI_KILL_LEADERBOARD_ID"]);
        Assert.Equal(100, PlayGamesPlatform.Scores["YOUR_MULTI_KD_LEADERBOARD_ID"]);
    }

    [Fact]
    public void RematchStartsOnlyWhenBothAgreeAndTheOthersKillCountsADeath()
    {
        var rival = EnterMatch();
        rival.RpcToScene("SetEnemyName", "Rival");
        rival.RpcToScene("PlayerKilled");
        Engine.Frame(2);
        var game = Live<MultiGameContPhoton>();
        Assert.True(game.IsGameOver);
        Assert.True(GameObject.Find("LoseSign").activeSelf);
        Assert.Equal(1, EncryptedPlayerPrefs.GetInt("MultiTotalDeaths", 0));

        Do("button RematchButton\nwait 1");
        // Our agreement alone is sent but does not restart the round.
        Assert.Equal(true, Sent("Rematch").Single().Args[0]);
        Assert.True(game.IsGameOver);

        rival.RpcToScene("Rematch", true);
        Engine.Frame(2);
        Assert.False(game.IsGameOver);
        Assert.False(GameObject.Find("GameOverScreen"));
        // A restart sends our start position again.
        Assert.Equal(GameObject.Find("Player").transform.position, (Vector3)Sent("SetEnemyStartPosition").Last().Args[0]);

        rival.RpcToScene("PlayerKilled");
        // The kill is counted before the refusal, so the deaths reach 2 and the enemy-left sign
        // shows.
        rival.RpcToScene("Rematch", false);
        Engine.Frame(2);
        Assert.Equal(2, EncryptedPlayerPrefs.GetInt("MultiTotalDeaths", 0));
        Assert.True(GameObject.Find("EnemyLeftSign").activeSelf);
        Assert.False(GameObject.Find("RematchButton").GetComponent<Button>().interactable);

        Do("button HomeButton\nwait 0.5");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Going home leaves the match and disconnects from Photon.
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void AnInviteReceivedCanBeDeclinedOrAcceptedAndTheInvitersServerTimeStartsTheMatch()
    {
        var ann = new Friend("200", "Ann");
        OpenLobby();
        Do("button FaceLoginButton");
        Run(2f, ann);
        // The friend's hidden room must exist before the invite so that Yes can join it.
        Assert.True(ann.Photon.CreateRoom("Room_12AB34", new RoomOptions { IsVisible = false, MaxPlayers = 2 }));

        ann.Chat.SendPrivateMessage(Me, "invite,Room_12AB34", true);
        Run(0.5f, ann);
        Assert.Equal("Ann invites you to a duel!", GameObject.Find("InviteText").GetComponent<Text>().text);
        Do("button NoButton");
        Run(0.5f, ann);
        Assert.Equal(new[] { "decline," }, ann.Messages);
        Assert.False(PhotonNetwork.inRoom);

        ann.Chat.SendPrivateMessage(Me, "invite,Room_12AB34", true);
        Run(0.5f, ann);
        Do("button YesButton");
        Run(1f, ann);
        Assert.Equal("Room_12AB34", PhotonNetwork.room.Name);
        // The invited side is not the room owner, so it does not pick the load time itself.
        Assert.False(PhotonNetwork.isMasterClient);
        Engine.Run(3f);
        // Three seconds pass and the lobby stays: without the inviter's SetSyncLoadTime the scene
        // never loads.
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);

        // The load time is one second ahead of server time, so 1.5 s of running is enough for
        // MultiMain to load.
        ann.Photon.RpcToScene("SetSyncLoadTime", PhotonNetwork.time + 1);
        Run(1.5f, ann);
        Assert.Equal("MultiMain", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PlayJoinsAWaitingRoomAndAHitOnTheBodyAloneDoesNotKill()
    {
        var rival = PhotonCloud.AddRemotePlayer("Rival");
        Assert.True(rival.CreateRoom(null, new RoomOptions { IsVisible = true, MaxPlayers = 2 }));
        OpenLobby();
        Do("button PlayButton\nwait 1");
        Assert.Same(rival.Room, PhotonNetwork.room);
        // The rival owns the room here, so it sends the load time.
        rival.RpcToScene("SetSyncLoadTime", PhotonNetwork.time + 1);
        Engine.Run(1.5f);
        Assert.Equal("MultiMain", SceneManager.GetActiveScene().name);

        // before the other's name arrives the match is paused: no aiming, no bow states sent
        Engine.MousePress(new Vector2(-3f, 0f)); Engine.Frame();
        Engine.MouseDrag(new Vector2(-5f, 0f)); Engine.Run(0.3f);
        Engine.MouseRelease(new Vector2(-5f, 0f)); Engine.Frame();
        // Bow state 0 means the press and drag had no effect.
        Assert.Equal(0, Live<MultiGameContPhoton>().BowState);
        Assert.Empty(PhotonCloud.Written);

        rival.RpcToScene("SetEnemyStartPosition", new Vector3(-6f, -1f, 0f));
        rival.RpcToScene("SetEnemyName", "Rival");
        Engine.Frame(2);
        // Aims at the enemy's body and not the head.
        ShootAt(GameObject.Find("Enemy").transform.Find("body").position);
        Assert.False(Live<MultiGameContPhoton>().IsGameOver);
        Assert.Empty(Sent("PlayerKilled"));
        ShootAt(GameObject.Find("Enemy").transform.Find("body").position);
        Assert.True(Live<MultiGameContPhoton>().IsGameOver);
        Assert.Single(Sent("PlayerKilled"));
    }
}
