// Stand-in for Photon PUN classic (a game server): PhotonNetwork, rooms, players and friends, as an
// in-process cloud. Operations (connect, join lobby, create/join rooms, leave, find friends) answer
// on a later frame through the PUN callbacks sent to every live MonoBehaviour. Incoming events
// (players joining/leaving, RPCs and serialized values from other players) wait in a queue that is
// dispatched on the next frame while isMessageQueueRunning is true, and held while it is false.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class ServerSettings
{
    public string AppID = "local-app";
    public string ChatAppID = "local-chat-app";
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public bool IsVisible { get; set; } = true;
    public bool IsOpen { get; set; } = true;
    public byte MaxPlayers { get; set; }
}

public class PhotonPlayer
{
    internal PhotonPlayer(string nickName, bool isLocal) { NickName = nickName ?? ""; IsLocal = isLocal; }
    /// <summary>Actor number in the current room (0 outside a room).</summary>
    public int ID { get; internal set; }
    public string NickName { get; set; }
    public bool IsLocal { get; }
    internal Room room;
    public bool IsMasterClient => room != null && room.master == this;
    public override string ToString() => "#" + ID + " '" + NickName + "'";
}

/// <summary>A room as the lobby lists it (a snapshot).</summary>
public class RoomInfo
{
    int count;
    internal RoomInfo(string name, RoomOptions o) { Name = name; o = o ?? new RoomOptions(); IsOpen = o.IsOpen; IsVisible = o.IsVisible; MaxPlayers = o.MaxPlayers; }
    internal RoomInfo(Room r) { Name = r.Name; IsOpen = r.IsOpen; IsVisible = r.IsVisible; MaxPlayers = r.MaxPlayers; count = r.PlayerCount; }
    public string Name { get; }
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    /// <summary>0 means no limit.</summary>
    public byte MaxPlayers { get; set; }
    public virtual int PlayerCount => count;
    public override string ToString() => "Room '" + Name + "' " + PlayerCount + "/" + MaxPlayers + (IsOpen ? " open" : " closed") + (IsVisible ? " visible" : " hidden");
}

/// <summary>A room on the in-process server; the players in it share this object.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    int nextActor = 1;
    internal Room(string name, RoomOptions o) : base(name, o) { }
    public override int PlayerCount => players.Count;
    internal PhotonPlayer master => players.FirstOrDefault();
    internal bool CanJoin => IsOpen && (MaxPlayers == 0 || players.Count < MaxPlayers);

    internal void Add(PhotonPlayer p) { p.ID = nextActor++; p.room = this; players.Add(p); }

    internal void Remove(PhotonPlayer p)
    {
        var oldMaster = master;
        players.Remove(p);
        p.room = null; p.ID = 0;
        if (players.Count == 0) { PhotonCloud.rooms.Remove(this); return; }
        if (PhotonNetwork.player.room != this || p.IsLocal) return;
        PhotonNetwork.Receive(() => PhotonNetwork.Send("OnPhotonPlayerDisconnected", p));
        var m = master;
        if (oldMaster != m) PhotonNetwork.Receive(() => PhotonNetwork.Send("OnMasterClientSwitched", m));
    }
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
}

public static class PhotonNetwork
{
    enum State { Disconnected, Connected, InLobby, InRoom }
    static State state;
    static bool busy;
    static int session;
    static readonly List<Action> inbox = new List<Action>();
    static bool dispatchScheduled, queueRunning = true;

    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer("", true);
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static float BackgroundTimeout = 60f;
    /// <summary>On reaching the master server (connect, leaving a room) the client goes on into the lobby.</summary>
    public static bool autoJoinLobby = true;
    /// <summary>Null until the first FindFriends answer arrives.</summary>
    public static List<FriendInfo> Friends { get; private set; }

    static PhotonNetwork() { PhotonCloud.Init(); }

    internal static void Reset()
    {
        state = State.Disconnected; busy = false; session++;
        inbox.Clear(); dispatchScheduled = false; queueRunning = true;
        PhotonServerSettings = new ServerSettings();
        player = new PhotonPlayer("", true);
        sendRate = 20; sendRateOnSerialize = 10; BackgroundTimeout = 60f; autoJoinLobby = true; Friends = null;
    }

    public static string playerName { get => player.NickName; set => player.NickName = value ?? ""; }
    public static bool connected => state != State.Disconnected;
    public static bool connectedAndReady => connected && !busy;
    public static bool insideLobby => state == State.InLobby;
    public static bool inRoom => state == State.InRoom;
    public static Room room => inRoom ? player.room : null;
    public static bool isMasterClient => inRoom && player.IsMasterClient;
    public static PhotonPlayer[] otherPlayers => room == null ? new PhotonPlayer[0] : room.players.Where(p => !p.IsLocal).ToArray();
    /// <summary>Server time in seconds, shared by every client of the process.</summary>
    public static double time => Time.unscaledTime;

    /// <summary>While false, incoming RPCs, serialized values and player events are held, not dispatched.</summary>
    public static bool isMessageQueueRunning
    {
        get => queueRunning;
        set { queueRunning = value; if (value && inbox.Count > 0) ScheduleDispatch(); }
    }

    // ---- operations (answered on a later frame) ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected || busy) { Debug.LogWarning("ConnectUsingSettings() failed: the client is already connected or connecting."); return false; }
        return Op(OnMasterServer);
    }

    public static void Disconnect()
    {
        if (!connected && !busy) return;
        player.room?.Remove(player);
        state = State.Disconnected; busy = false; session++;
        inbox.Clear();
        EngineLoop.Later(() => Send("OnDisconnectedFromPhoton"));
    }

    public static bool JoinLobby() => Ready(State.Connected) && Op(() => { state = State.InLobby; Send("OnJoinedLobby"); });

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => OnMaster(() =>
    {
        string n = roomName ?? Guid.NewGuid().ToString();
        if (PhotonCloud.Find(n) != null) { Fail("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist."); return; }
        var r = new Room(n, roomOptions);
        PhotonCloud.rooms.Add(r);
        Enter(r, true);
    });

    public static bool JoinRoom(string roomName) => OnMaster(() =>
    {
        var r = PhotonCloud.Find(roomName);
        if (r == null) Fail("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
        else if (!r.CanJoin) Fail("OnPhotonJoinRoomFailed", r.IsOpen ? 32765 : 32764, r.IsOpen ? "Game full" : "Game closed");
        else Enter(r, false);
    });

    /// <summary>Joins an open visible room with space, or answers OnPhotonRandomJoinFailed.</summary>
    public static bool JoinRandomRoom() => OnMaster(() =>
    {
        var r = PhotonCloud.FindRandom();
        if (r == null) Fail("OnPhotonRandomJoinFailed", 32760, "No match found");
        else Enter(r, false);
    });

    public static bool LeaveRoom() => Ready(State.InRoom) && Op(() =>
    {
        player.room?.Remove(player);
        inbox.Clear();
        state = State.Connected;
        Send("OnLeftRoom");
        OnMasterServer();
    });

    /// <summary>Lobby list: the visible rooms, as snapshots (empty outside the lobby).</summary>
    public static RoomInfo[] GetRoomList() =>
        insideLobby ? PhotonCloud.rooms.Where(r => r.IsVisible).Select(r => new RoomInfo(r)).ToArray() : new RoomInfo[0];

    /// <summary>Asks which of these users are connected (by player name) and in which room; answers in Friends.</summary>
    public static bool FindFriends(string[] friendsToFind) => friendsToFind != null && OnMaster(() =>
    {
        Friends = friendsToFind.Select(id =>
        {
            var p = PhotonCloud.remotes.Select(x => x.Player).FirstOrDefault(x => x.NickName == id);
            return new FriendInfo { Name = id, IsOnline = p != null, Room = p?.room?.Name };
        }).ToList();
        Send("OnUpdatedFriendList");
    });

    public static void LoadLevel(string levelName) { UnityEngine.SceneManagement.SceneManager.LoadScene(levelName); }

    // ---- internals ----

    static bool Ready(params State[] states)
    {
        if (!busy && states.Contains(state)) return true;
        Debug.LogError("Operation not allowed now: the client is " + (busy ? "busy with another operation" : state.ToString()) + ".");
        return false;
    }

    /// <summary>As PUN on the master server: into the lobby with autoJoinLobby, else OnConnectedToMaster.</summary>
    static void OnMasterServer()
    {
        state = autoJoinLobby ? State.InLobby : State.Connected;
        Send(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
    }

    static bool OnMaster(Action complete) => Ready(State.Connected, State.InLobby) && Op(complete);

    static bool Op(Action complete)
    {
        int s = session;
        busy = true;
        EngineLoop.Later(() => { if (s != session) return; busy = false; complete(); });
        return true;
    }

    static void Fail(string callback, int code, string message) { Send(callback, (object)new object[] { (short)code, message }); }

    static void Enter(Room r, bool created)
    {
        r.Add(player);
        state = State.InRoom;
        if (created) Send("OnCreatedRoom");
        Send("OnJoinedRoom");
    }

    /// <summary>Sends a PUN callback to every live MonoBehaviour that has it.</summary>
    internal static void Send(string callback, params object[] args)
    {
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (mb && EngineLoop.FindMethod(mb.GetType(), callback) != null) EngineLoop.Call(mb, callback, args);
    }

    /// <summary>An incoming event for the local client, dispatched on a later frame while the queue runs.</summary>
    internal static void Receive(Action a) { inbox.Add(a); if (queueRunning) ScheduleDispatch(); }

    static void ScheduleDispatch()
    {
        if (dispatchScheduled) return;
        dispatchScheduled = true;
        EngineLoop.Later(() =>
        {
            for (dispatchScheduled = false; queueRunning && inbox.Count > 0; )
            {
                var a = inbox[0];
                inbox.RemoveAt(0);
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        });
    }
}
