/*
 * Runs the online lobby for a two-player match, reached either by quick play or by inviting a
 * Facebook friend. Facebook login gives the user ID that becomes both the Photon player name and
 * the chat user ID. The Graph API friend list fills scroll rows, and chat status updates keep
 * those rows current. Invites travel as comma-separated private chat messages carrying a hidden
 * room's name. Update pumps the chat client, joins the lobby once connected, and while in a room
 * polls CheckPlayerCount, which either syncs a timed scene load with the other player or, after a
 * random wait alone in a visible room, starts a match against a bot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.MiniJSON;
using Facebook.Unity;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using Photon;

/// <summary>
/// Photon callbacks come through PunBehaviour overrides, and chat callbacks through
/// IChatClientListener, which the chat client calls from inside Service in Update.
/// </summary>
public class LobyPhoton : PunBehaviour, IChatClientListener
{
    [SerializeField] Button faceLoginButton = null;
    [SerializeField] Button faceLogoutButton = null;
    [SerializeField] GameObject invitePopup = null;
    [SerializeField] Text inviteText = null;
    [SerializeField] GameObject inviteDeclinedPopup = null;
    [SerializeField] Text inviteDeclinedText = null;
    [SerializeField] Text quickStatusText = null;
    [SerializeField] Text friendStatusText = null;
    [SerializeField] Text howtoSeeFriendsText = null;
    [SerializeField] GameObject FaceFriendPrefab = null;
    [SerializeField] RectTransform ScrollContentTransform = null;
    [SerializeField] InputField userNameIField = null;
    [SerializeField] GameObject loadingAnim = null;
    [SerializeField] GameObject enterName = null;
    string userName;

    /// <summary>
    /// Room name from the last invite received; ButtonInvitePopupYes joins it.
    /// </summary>
    string inviteRoomName;
    const string roomPrefix = "Room";
    RoomInfo[] roomsList;

    /// <summary>
    /// Photon server time at which both clients load the match scene; zero means none has been set
    /// yet, which CheckPlayerCount treats as the cue to schedule one.
    /// </summary>
    double syncLoadTime = 0;
    /// <summary>
    /// Set by LoadMultiMain so later polls of CheckPlayerCount do not start the load again.
    /// </summary>
    bool loadCalled = false;
    /// <summary>
    /// Time.time when the current room was joined; the bot wait counts from here.
    /// </summary>
    float joinRoomTime = 0;
    /// <summary>
    /// Seconds to wait alone in a visible room before falling back to a bot, picked in Start
    /// between 15 and 20.
    /// </summary>
    float randomBotTime;

    #region facebook
    /// <summary>
    /// Parallel arrays filled by FBLoadFriendsCallBack: index i holds one friend's Facebook user ID
    /// and that friend's display name.
    /// </summary>
    string[] friendIDs;
    string[] friendNames;

    /// <summary>
    /// When the SDK is already initialized, a user who is still logged in is signed in again at
    /// once so the chat connection and friend list are rebuilt; otherwise initialization runs first
    /// and login waits for the button or for OnJoinedLobby.
    /// </summary>
    private void Awake()
    {
        if(!FB.IsInitialized)
        {
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();

            if(FB.IsLoggedIn)
            {
                ButtonFacebookLogin();
            }
        }
    }
    /// <summary>
    /// Created in Start with this object as listener; it only sends and receives while Service is
    /// called, which Update does every frame.
    /// </summary>
    ExitGames.Client.Photon.Chat.ChatClient chatClient;

    /// <summary>
    /// Connects with no custom authentication, so the given ID is used as the chat user ID as is.
    /// Callers pass the Facebook user ID, the same value set as the Photon player name, so chat
    /// friends and Photon friends match on one key. chatClient must already exist from Start.
    /// </summary>
    public void Connect2Chat(string chatUserName)
    {
        ExitGames.Client.Photon.Chat.AuthenticationValues av = new ExitGames.Client.Photon.Chat.AuthenticationValues();
        av.UserId = chatUserName;
        av.AuthType = ExitGames.Client.Photon.Chat.CustomAuthenticationType.None;
        chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "1.0", av);
    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }
    /// <summary>
    /// Called when the SDK shows or hides its own UI over the game; a time scale of 0 freezes
    /// time-based updates until the game is shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }
    /// <summary>
    /// Asks for the friends permission that the /me/friends request in FacebookAuthCallback relies
    /// on; the outcome arrives in FacebookAuthCallback.
    /// </summary>
    public void ButtonFacebookLogin()
    {
        List<string> permissions = new List<string>() { "public_profile", "user_friends" };
        FB.LogInWithReadPermissions(permissions, FacebookAuthCallback);
    }
    /// <summary>
    /// Going offline before disconnecting lets friends' rows switch away from online. Rows are
    /// destroyed and friendStatus is cleared in every case, so OnStatusUpdate and OnJoinedLobby
    /// stop touching them. The login button is then restored and the logout button greyed out.
    /// </summary>
    public void ButtonFacebookLogout()
    {
        if(FB.IsLoggedIn)
        {
            FB.LogOut();
            chatClient.SetOnlineStatus(ChatUserStatus.Offline);
            chatClient.Disconnect();
        }
        // Destroy takes effect at the end of the frame, so childCount stays the same during this
        // loop and every child index is reached.
        for(int i= 0;  i<ScrollContentTransform.childCount; i++)
        {
            Destroy(ScrollContentTransform.GetChild(i).gameObject);
        }
        friendStatus = null;
        faceLoginButton.enabled=true;
        faceLoginButton.gameObject.GetComponent<Image>().color = Color.white;
        faceLogoutButton.enabled=false;
        faceLogoutButton.gameObject.GetComponent<Image>().color = new Color(1f,1f,1f,0.4f);
    }
    /// <summary>
    /// Tests FB.IsLoggedIn rather than the result, so a cancelled or failed login only logs. On
    /// success the user ID feeds Photon and chat, the friend request starts, and the login and
    /// logout buttons swap their enabled and faded states.
    /// </summary>
    private void FacebookAuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            var aToken = AccessToken.CurrentAccessToken; 
            Debug.Log(aToken.UserId);
            PhotonNetwork.playerName = aToken.UserId;
            Connect2Chat(aToken.UserId);

            FB.API("/me/friends?fields=id,name", HttpMethod.GET, FBLoadFriendsCallBack);
            faceLoginButton.enabled=false;
            faceLoginButton.gameObject.GetComponent<Image>().color = new Color(1f,1f,1f,0.4f);
            faceLogoutButton.enabled=true;
            faceLogoutButton.gameObject.GetComponent<Image>().color = Color.white;
        }
        else
        {
            Debug.Log("User not loged in");
        }
    }
    /// <summary>
    /// Parses the raw JSON with MiniJSON: the top-level "data" list holds one dictionary per friend
    /// with "id" and "name". Results that carry an error are ignored, leaving earlier arrays and
    /// rows as they were. The IDs then go to Photon FindFriends, whose answer fills
    /// PhotonNetwork.Friends, and to chat so status updates arrive.
    /// </summary>
    void FBLoadFriendsCallBack(IGraphResult result)
    {
        if (result.Error == null)
        {
            Dictionary<string,object> data = Json.Deserialize(result.RawResult) as Dictionary<string,object>;
            List<object> friendList = data["data"] as List<object>;
            friendIDs = new string[friendList.Count];
            friendNames = new string[friendList.Count];

            for(int i= 0; i<friendList.Count; i++)
            {
                Dictionary<string,object> item = friendList[i] as Dictionary<string,object>;
                friendIDs[i] = item["id"] as string;
                friendNames[i] = item["name"] as string;
                Debug.Log("ID: "+friendIDs[i]+"    name: "+friendNames[i]);
            }
            PhotonNetwork.FindFriends(friendIDs);
            // If chat is not connected yet, OnConnected adds the same friendIDs once the
            // connection completes.
            if(chatClient.CanChat)
            {
                chatClient.AddFriends(friendIDs);
            }
            // A second sign-in, from OnJoinedLobby while the first list still waits, replaces the
            // first list rather than adding its rows a second time.
            if(Co_SetFriendsList != null) StopCoroutine(Co_SetFriendsList);
            Co_SetFriendsList = StartCoroutine(_SetFriendsList());
        }
    }
    /// <summary>
    /// Handle of the running list coroutine, kept so a newer friend list can stop it.
    /// </summary>
    Coroutine Co_SetFriendsList;
    /// <summary>
    /// Clears old rows, then polls every 0.3 seconds until PhotonNetwork.Friends is non-null, which
    /// marks the FindFriends answer. Each friend gets a row with its name, and its status is set by
    /// comparing Photon friend names, which are user IDs, to friendIDs. Friends missing from the
    /// Photon answer keep the prefab's defaults. A new friendStatus maps each ID to its row for
    /// later chat updates.
    /// </summary>
    IEnumerator _SetFriendsList()
    {
        for(int i= 0;  i<ScrollContentTransform.childCount; i++)
        {
            Destroy(ScrollContentTransform.GetChild(i).gameObject);
        }
        while(PhotonNetwork.Friends==null)
        {
            yield return new WaitForSeconds(0.3f);
        }
        friendStatus = new Dictionary<string, GameObject>();
        Debug.Log("friendIDs.Length: "+friendIDs.Length);
        for(int i=0; i<friendIDs.Length; i++)
        {
            GameObject friendRow = Instantiate(FaceFriendPrefab);
            friendRow.transform.SetParent(ScrollContentTransform,false);
            friendRow.transform.Find("NameText").GetComponent<Text>().text = friendNames[i];

            foreach(FriendInfo fi in PhotonNetwork.Friends)
            {
                Debug.Log( "fi.name: "+fi.Name+"   friendID: "+friendIDs[i]);
                if(fi.Name == friendIDs[i])
                {
                    Debug.Log(fi.Name+"  is online: "+fi.IsOnline);
                    if(fi.IsOnline)
                    {
                        friendRow.transform.Find("StatusText").GetComponent<Text>().text = LocalizationManager.Instance.GetText("ONLINE");
                       friendRow.transform.Find("StatusText").GetComponent<Text>().font = LocalizationManager.Instance.GetFont();
                        friendRow.transform.Find("Button").GetComponent<Button>().enabled = true;
                        friendRow.transform.Find("Button").GetComponent<Image>().color = Color.white;
                    }
                    else
                    {
                        friendRow.transform.Find("StatusText").GetComponent<Text>().text = LocalizationManager.Instance.GetText("OFFLINE");
                        friendRow.transform.Find("StatusText").GetComponent<Text>().font = LocalizationManager.Instance.GetFont();
                        friendRow.transform.Find("StatusText").GetComponent<Text>().color = Color.red;
                        friendRow.transform.Find("Button").GetComponent<Button>().enabled = false;
                        friendRow.transform.Find("Button").GetComponent<Image>().color = new Color(1f,1f,1f,0.2f);
                    }
                }
            }
            // Copied into a loop-local variable so each listener captures its own ID; capturing i
            // would hand every button the final value of i.
            string friendID = friendIDs[i];
            friendRow.transform.Find("Button").GetComponent<Button>().onClick.AddListener(()=>{ButtonInviteFriends( friendID );});

            // Dictionary.Add throws if the same ID appears twice in friendIDs.
            friendStatus.Add(friendID,friendRow);
        }
        // An empty list shows the hint on how to see friends.
        if(friendIDs.Length == 0)
        {
            howtoSeeFriendsText.gameObject.SetActive(true);
        }
        else
        {
            howtoSeeFriendsText.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Creates a hidden two-player room, so random matchmaking cannot fill it, then sends the
    /// invite once the room exists. Going Invisible in chat makes friends' lists show this player
    /// as in a room. The invited friend's button is disabled at once against repeat invites, and
    /// isQuickGame is cleared so OnJoinedRoom writes to the friend status text.
    /// </summary>
    public void ButtonInviteFriends(string friendID)
    {
        string[] letters = new string[]{"A","B","C","D","E","F","G","H","I","J","K","L","M","N","O","P","Q","R","S","T","U","V","W","X","Y","Z"};
        // Integer Random.Range excludes its upper bound, so each number is 10 to 98 and each
        // letter index 0 to 25; one possible result is Room_42KQ17.
        string roomName = roomPrefix+"_"+Random.Range(10,99)+letters[Random.Range(0,letters.Length)]+letters[Random.Range(0,letters.Length)]+Random.Range(10,99); 

        RoomOptions roomOps = new RoomOptions() { IsVisible = false, MaxPlayers = 2 };
        PhotonNetwork.CreateRoom(roomName,roomOps,TypedLobby.Default);
        StartCoroutine(_SendInviteMessage(friendID, roomName));
        chatClient.SetOnlineStatus(ChatUserStatus.Invisible);
        
        if(friendStatus.ContainsKey(friendID))
        {
            GameObject friendRow = friendStatus[friendID];
            friendRow.transform.Find("Button").GetComponent<Button>().enabled = false;
            friendRow.transform.Find("Button").GetComponent<Image>().color = new Color(1f,1f,1f,0.2f);
        }

        isQuickGame = false;
    }
    /// <summary>
    /// Polls every 0.2 seconds until the player is inside a room, then sends "invite," plus the
    /// room name, which the friend's OnPrivateMessage splits at the comma. If the send call returns
    /// false the room is left, because no one will be told to join it.
    /// </summary>
    IEnumerator _SendInviteMessage(string friendID, string roomName)
    {
        friendStatusText.text = LocalizationManager.Instance.GetText( "CREATING_ROOM" );
        friendStatusText.font = LocalizationManager.Instance.GetFont();
        while(PhotonNetwork.room == null)
        {
            yield return new WaitForSeconds(0.2f);
        }
        
        friendStatusText.text = LocalizationManager.Instance.GetText( "INVITE_SEND" );

        if(! chatClient.SendPrivateMessage( friendID, "invite,"+roomName, true))
        {
            PhotonNetwork.LeaveRoom();
        }
    }
    /// <summary>
    /// Joins the hidden invite room by its stored name; clearing isQuickGame routes the
    /// OnJoinedRoom status to the friend text.
    /// </summary>
    public void ButtonInvitePopupYes()
    {
        invitePopup.SetActive(false);
        friendStatusText.text = LocalizationManager.Instance.GetText( "INVITATION_ACCEPTED" );
        friendStatusText.font = LocalizationManager.Instance.GetFont();
        isQuickGame = false;
        PhotonNetwork.JoinRoom(inviteRoomName);
    }
    /// <summary>
    /// Sends "decline," to the sender of the last invite; the sender's OnPrivateMessage then shows
    /// the declined popup and leaves the room it created.
    /// </summary>
    public void ButtonInvitePopupNo()
    {
        invitePopup.SetActive(false);
        friendStatusText.text = LocalizationManager.Instance.GetText( "INVITATION_DECLINED" );
        friendStatusText.font = LocalizationManager.Instance.GetFont();
        chatClient.SendPrivateMessage(lastInviteSenderID,"decline,",true);
    }
    public void ButtonDeclinedPopupOk()
    {
        inviteDeclinedPopup.SetActive(false);
    }
    #endregion


    // Use this for initialization
    void Start ()
    {
        randomBotTime = Random.Range(15f,20f);
        // Connects only when no connection exists, so entering this scene with a live connection
        // keeps it.
        if(!PhotonNetwork.connected)
        {
            PhotonNetwork.ConnectUsingSettings("1.5.3");
        }

        // Restores the name that ButtonCreateOrJoinRoom saved into the input field.
        string savedName = EncryptedPlayerPrefs.GetString("MultiPlayerName",string.Empty);
        if( savedName != string.Empty)
        {
            userNameIField.text = savedName;
        }
        quickStatusText.font = LocalizationManager.Instance.GetFont();
        friendStatusText.font = LocalizationManager.Instance.GetFont();


        // Must exist before any chat call; Update, OnJoinedLobby, Connect2Chat and OnDestroy all
        // use it.
        chatClient = new ChatClient(this);
    }
    // Update is called once per frame
    void Update()
    {
        // Service sends queued chat traffic and dispatches incoming events to this object's
        // listener methods.
        if( chatClient != null)
        {
            chatClient.Service();
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ButtonHome();
        }

        // In a room, the player count is polled every frame. Outside a room, once the connection
        // is ready, the lobby is joined a single time: JoinLobby is asynchronous and insideLobby
        // stays false until it completes, so joiningLobby prevents a request every frame.
        if(PhotonNetwork.inRoom)
        {
            CheckPlayerCount();
        }
        else if( PhotonNetwork.connectedAndReady && !PhotonNetwork.insideLobby && !joiningLobby)
        {
            PhotonNetwork.JoinLobby();
            joiningLobby = true;
        }
	}
    public void ButtonHome()
    {
        if(PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
        SceneManager.LoadScene("MainMenu");
    }
    /// <summary>
    /// Only ever set to true, so this scene instance requests the lobby at most once.
    /// </summary>
    bool joiningLobby = false;
    /// <summary>
    /// Saves the typed name, or a random Player_1000..9998 name when the field is empty, swaps the
    /// name panel for the loading animation and starts matchmaking. Setting isQuickGame after
    /// StartCoroutine still comes in time, because OnJoinedRoom arrives later from the network.
    /// </summary>
    public void ButtonCreateOrJoinRoom()
    {
        
        string userName = "Player_"+Random.Range(1000, 9999);
        if(userNameIField.text != string.Empty)
        {
            userName = userNameIField.text;
        }
        EncryptedPlayerPrefs.SetString("MultiPlayerName",userName);
        enterName.SetActive(false);
        loadingAnim.SetActive(true);
        StartCoroutine(_WaitForConnection());
        isQuickGame = true;
    }
    /// <summary>
    /// Waits in 0.2 second steps for a ready connection inside the lobby. Then it tries a random
    /// join if the lobby lists any room, and otherwise creates a visible two-player room with a
    /// null name, leaving the server to choose it. A false return from JoinRandomRoom makes it
    /// create a room at once; a join the server rejects reaches OnPhotonRandomJoinFailed instead.
    /// </summary>
    IEnumerator _WaitForConnection()
    {
        while( !PhotonNetwork.connectedAndReady || !PhotonNetwork.insideLobby)
        {
            yield return new WaitForSeconds(0.2f);
        }
        if( PhotonNetwork.GetRoomList().Length > 0)
        {
            bool isJoined = PhotonNetwork.JoinRandomRoom();
            Debug.Log("isJoined   "+isJoined);
            if( !isJoined )
            {
                RoomOptions roomOps = new RoomOptions() { IsVisible = true, MaxPlayers = 2 };
                PhotonNetwork.CreateRoom(null,roomOps,TypedLobby.Default);
            }
        }
        else
        {
            RoomOptions roomOps = new RoomOptions() { IsVisible = true, MaxPlayers = 2 };
            PhotonNetwork.CreateRoom(null,roomOps,TypedLobby.Default);
        }
    }
    /// <summary>
    /// A random join was refused, for example because every listed room is full; creating a visible
    /// room lets the next searching player join this one.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonJoinRoomFailed called...");
        RoomOptions roomOps = new RoomOptions() { IsVisible = true, MaxPlayers = 2 };
        PhotonNetwork.CreateRoom(null,roomOps,TypedLobby.Default);
    }
    /// <summary>
    /// Runs on each lobby entry and puts chat online. When rows already exist, only buttons of
    /// friends that Photon reports online are re-enabled, undoing the disabled state an invite
    /// leaves; nothing is disabled here. Without rows, a user still logged in is signed in again to
    /// build them, and the login button is enabled.
    /// </summary>
    public override void OnJoinedLobby()
    {
        Debug.Log("Joined to Lobby...");


        if(chatClient.CanChat)
        {
            chatClient.SetOnlineStatus(ChatUserStatus.Online);
        }
        if(friendStatus!=null)
        {
            foreach(KeyValuePair<string,GameObject> pair in friendStatus)
            {
                foreach(FriendInfo fi in PhotonNetwork.Friends)
                {
                    if(fi.Name == pair.Key && fi.IsOnline)
                    {
                        GameObject friendRow = pair.Value;
                        friendRow.transform.Find("Button").GetComponent<Button>().enabled = true;
                        friendRow.transform.Find("Button").GetComponent<Image>().color = Color.white;
                    }
                }
            }
        }
        else
        {
            if(FB.IsLoggedIn)
            {
                ButtonFacebookLogin();
            }
            faceLoginButton.enabled=true;
            faceLoginButton.gameObject.GetComponent<Image>().color = Color.white;
        }
    }
    /// <summary>
    /// Picks which status text OnJoinedRoom writes: true after quick play, false after an invite is
    /// sent or accepted.
    /// </summary>
    bool isQuickGame;
    /// <summary>
    /// Records the join time for the bot timer and checks players at once, since a second player
    /// may already be present.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Connected to Room: "+PhotonNetwork.room.Name);
        if(isQuickGame)
        {
            quickStatusText.text = LocalizationManager.Instance.GetText("STARTING_GAME");
        }
        else
        {
            friendStatusText.text = LocalizationManager.Instance.GetText("STARTING_GAME");
        }
        joinRoomTime = Time.time;
        CheckPlayerCount();
    }
    /// <summary>
    /// With another player present, the master client picks a load time two seconds ahead on the
    /// shared Photon clock and sends it buffered, so a client joining later still receives it; each
    /// client loads once the clock passes it. Example: the master reads 100.5 and sets 102.5, and
    /// both load at or after 102.5.
    /// </summary>
    void CheckPlayerCount()
    {
        // LoadMultiMain turns the message queue off, so this branch stops running once loading has
        // begun.
        if(PhotonNetwork.isMessageQueueRunning && PhotonNetwork.otherPlayers.Length >0)
        {
            PhotonNetwork.BackgroundTimeout = 5f;
            if(PhotonNetwork.isMasterClient)
            {
                if(syncLoadTime ==0)
                {
                    syncLoadTime = PhotonNetwork.time+ 2;
                    photonView.RPC("SetSyncLoadTime",PhotonTargets.OthersBuffered,syncLoadTime);
                }
                else if(!loadCalled && PhotonNetwork.time>=syncLoadTime)
                {
                    LoadMultiMain();
                }
            }
            else if(syncLoadTime !=0 && !loadCalled && PhotonNetwork.time>=syncLoadTime)
            {
                LoadMultiMain();
            }
        }
        else if(PhotonNetwork.room.IsVisible &&  Time.time >= joinRoomTime + randomBotTime)
        {
            PhotonNetwork.room.IsOpen =false;
            InventoryController.instance.MultiPlayWithBot = true;
            if(InventoryController.instance.MultiAvailableBotNames == null || InventoryController.instance.MultiAvailableBotNames.Count == 0)
            {
                InventoryController.instance.InitializeMultiAvailableBotNames();
            }
            Debug.Log("cnt: "+InventoryController.instance.MultiAvailableBotNames.Count);
            // With a pool of 8 names, Random.Range(0, 8) picks an index from 0 to 7.
            InventoryController.instance.MultiEnemyName = InventoryController.instance.MultiAvailableBotNames[Random.Range(0, InventoryController.instance.MultiAvailableBotNames.Count)];
            
            // %10 percent to chance to play with random name that does not exist in list
            if(Random.value < 0.1f)
            {
                InventoryController.instance.MultiEnemyName = "Player_"+Random.Range(1000, 9999);
            }
            else
            {
                // The chosen name leaves the pool so later bot matches pick other names until the
                // pool empties and is refilled; a random Player_ name never came from the pool, so
                // nothing is removed then.
                InventoryController.instance.MultiAvailableBotNames.Remove(InventoryController.instance.MultiEnemyName);
            }
            Debug.Log("cnt: " +InventoryController.instance.MultiAvailableBotNames.Count);
            // Upper bounds are exclusive: the first three values are 0 to 5, the fourth 0 to 1 and
            // the fifth 0 to 2.
            InventoryController.instance.MultiBotItems = new int[]{Random.Range(0,6),Random.Range(0,6),Random.Range(0,6),Random.Range(0,2),Random.Range(0,3)};

            PhotonNetwork.LoadLevel("MultiMain");
        }
    }
    /// <summary>
    /// Pausing the message queue holds incoming network messages through the scene change instead
    /// of dispatching them now, and loadCalled stops repeat calls. Send rates rise to 40 per second
    /// for the match, and the bot flag is cleared because a real opponent is present.
    /// </summary>
    void LoadMultiMain()
    {
        loadCalled = true;
        PhotonNetwork.isMessageQueueRunning = false;
        PhotonNetwork.sendRate = 40;
        PhotonNetwork.sendRateOnSerialize = 40;
        InventoryController.instance.MultiPlayWithBot = false;
        PhotonNetwork.LoadLevel("MultiMain");
    }
    /// <summary>
    /// Takes the master's load time; because it is sent buffered, a client that joins after the
    /// call also receives it.
    /// </summary>
    [PunRPC]
    void SetSyncLoadTime(double loadTime)
    {
        syncLoadTime = loadTime;
    }

    #region chat
    /// <summary>
    /// Maps a friend's user ID to that friend's row; it is null until the list coroutine builds it
    /// and again after logout, and OnJoinedLobby and OnStatusUpdate test for that.
    /// </summary>
    Dictionary<string,GameObject> friendStatus;
    public void DebugReturn(DebugLevel level, string message)
    {
        Debug.Log("DebugReturn: level "+level+"   message: "+message);
    }

    public void OnDisconnected()
    {
        Debug.Log("Chat disconnected");
    }

    /// <summary>
    /// Registers friends for status updates and announces this user as online, covering friends
    /// that loaded before the connection finished.
    /// </summary>
    public void OnConnected()
    {
        Debug.Log("Chat connected, userID: "+chatClient.UserId);
        chatClient.AddFriends(friendIDs);
        chatClient.SetOnlineStatus(ChatUserStatus.Online);
    }

    public void OnChatStateChange(ChatState state)
    {
        Debug.Log("ChatStateChange: state "+state);
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
    }
    string lastInviteSenderID;
    /// <summary>
    /// Messages whose sender is this user's own ID are ignored. The sender's ID becomes a display
    /// name through the parallel arrays, falling back to the raw ID. The text is split at commas:
    /// "invite" stores the room name and sender and opens the invite popup, while "decline" opens
    /// the declined popup and leaves the room made for that invite.
    /// </summary>
    public void OnPrivateMessage(string sender,object message,string channelName)
    {
        
        if(sender != chatClient.UserId)
        {
            string senderName =sender;
            for(int i = 0; i<friendIDs.Length; i++)
            {
                if(friendIDs[i] == sender)
                {
                    senderName = friendNames[i];
                }
            }
            string msg = (string)message;
            string[] data = msg.Split(',');
            
            if(data.Length>=1)
            {

                if(data[0] =="invite")
                {
                    inviteRoomName = data[1];
                    Debug.Log("message received from "+sender+ "  message: "+inviteRoomName);
                    lastInviteSenderID = sender;
                    inviteText.text = LocalizationManager.Instance.GetText( "INVITE_MESSAGE_1" )+senderName+LocalizationManager.Instance.GetText( "INVITE_MESSAGE_2" );
                    inviteText.font = LocalizationManager.Instance.GetFont();
                    invitePopup.SetActive(true);
                    // poppupu aç

                    return;
                }
                else if( data[0] == "decline")
                {
                    inviteDeclinedText.text = LocalizationManager.Instance.GetText( "DECLINE_MESSAGE_1" )+senderName+LocalizationManager.Instance.GetText( "DECLINE_MESSAGE_2" );
                    inviteDeclinedText.font = LocalizationManager.Instance.GetFont();
                    inviteDeclinedPopup.SetActive(true);
                    PhotonNetwork.LeaveRoom();
                }
            }
        }
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    /// <summary>
    /// Updates a row by the friend's status code. Online shows green with the invite button
    /// enabled. Invisible, which ButtonInviteFriends sets while waiting in an invite room, shows In
    /// Room in yellow with the button disabled. Any other status shows Offline in red. Users
    /// without a row are ignored.
    /// </summary>
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        Debug.Log("Status Update received! user: "+user+"  status: "+status);
        if(friendStatus != null && friendStatus.ContainsKey(user))
        {
            GameObject friendRow = friendStatus[user];
            friendRow.transform.Find("StatusText").GetComponent<Text>().font = LocalizationManager.Instance.GetFont();
            if(status == ChatUserStatus.Online)
            {
                friendRow.transform.Find("StatusText").GetComponent<Text>().text = LocalizationManager.Instance.GetText("ONLINE");
                friendRow.transform.Find("StatusText").GetComponent<Text>().color = Color.green;
                friendRow.transform.Find("Button").GetComponent<Button>().enabled = true;
                friendRow.transform.Find("Button").GetComponent<Image>().color = Color.white;
            }
            else if(status == ChatUserStatus.Invisible)
            {
                friendRow.transform.Find("StatusText").GetComponent<Text>().text = LocalizationManager.Instance.GetText("IN_ROOM");
                friendRow.transform.Find("StatusText").GetComponent<Text>().color = Color.yellow;
                friendRow.transform.Find("Button").GetComponent<Button>().enabled = false;
                friendRow.transform.Find("Button").GetComponent<Image>().color = new Color(1,1,1,0.2f);
            }
            else
            {
                friendRow.transform.Find("StatusText").GetComponent<Text>().text = LocalizationManager.Instance.GetText("OFFLINE");
                friendRow.transform.Find("StatusText").GetComponent<Text>().color = Color.red;
                friendRow.transform.Find("Button").GetComponent<Button>().enabled = false;
                friendRow.transform.Find("Button").GetComponent<Image>().color = new Color(1,1,1,0.2f);
            }
        }
    }
    #endregion

    /// <summary>
    /// When the scene closes, the user is set offline before disconnecting so friends' rows update;
    /// this is skipped when chat cannot send.
    /// </summary>
    void OnDestroy()
    {
        if(chatClient.CanChat)
        {
            chatClient.SetOnlineStatus(ChatUserStatus.Offline);
            chatClient.Disconnect();
        }
    }
}
