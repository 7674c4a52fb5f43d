// Stand-in for Photon PUN classic (a game server): the in-process server, and the control that is
// not PUN API: tests (and the host) use PhotonCloud and RemotePlayer to act as the other player:
// connect a remote player, let it create or join rooms, read the RPCs and serialized values the
// local client sent, and send RPCs and serialized values to the local client; an answering friend
// also sends private chat messages and keeps those it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>An RPC the local client sent to the other players, as the server received it.</summary>
public sealed class SentRpc
{
    internal SentRpc(int viewID, string method, object[] args, PhotonTargets target) { ViewID = viewID; Method = method; Args = args; Target = target; }
    public int ViewID { get; }
    public string Method { get; }
    public object[] Args { get; }
    public PhotonTargets Target { get; }
    public override string ToString() => Method + "(" + string.Join(", ", Args.Select(a => a?.ToString() ?? "null")) + ") -> " + Target;
}

/// <summary>The values one OnPhotonSerializeView write of the local client sent.</summary>
public sealed class SerializedValues
{
    internal SerializedValues(int viewID, object[] values) { ViewID = viewID; Values = values; }
    public int ViewID { get; }
    public object[] Values { get; }
}

/// <summary>Stand-in control (not PUN API): the in-process Photon server.</summary>
public static class PhotonCloud
{
    internal static readonly List<Room> rooms = new List<Room>();
    internal static readonly List<RemotePlayer> remotes = new List<RemotePlayer>();
    internal static readonly List<SentRpc> sent = new List<SentRpc>();
    internal static readonly List<SerializedValues> written = new List<SerializedValues>();
    internal static int lastViewId;

    static PhotonCloud() { EngineLoop.resetHooks.Add(() => { rooms.Clear(); remotes.Clear(); sent.Clear(); written.Clear(); lastViewId = 0; PhotonNetwork.Reset(); }); }

    internal static void Init() { }

    /// <summary>Connects another player (named like a player name or a Facebook user id) to the server.</summary>
    public static RemotePlayer AddRemotePlayer(string nickName)
    {
        var r = new RemotePlayer(nickName);
        remotes.Add(r);
        return r;
    }

    /// <summary>
    /// A Facebook friend (added to FB.StandIn too) online in chat who answers an invitation by
    /// itself on its next frame: accepting joins the invitation's room, declining answers
    /// "decline,". For the host, whose commands cannot play the friend's side.
    /// </summary>
    public static void AddAnsweringFriend(string id, string name, bool accepts)
    {
        Facebook.Unity.FB.StandIn.AddFriend(id, name);
        new AnsweringFriend(AddRemotePlayer(id), id, accepts).Tick();
    }

    sealed class AnsweringFriend : ExitGames.Client.Photon.Chat.IChatClientListener
    {
        readonly RemotePlayer player;
        readonly bool accepts;
        readonly ExitGames.Client.Photon.Chat.ChatClient chat;

        internal AnsweringFriend(RemotePlayer player, string id, bool accepts)
        {
            this.player = player;
            this.accepts = accepts;
            chat = new ExitGames.Client.Photon.Chat.ChatClient(this);
            chat.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues { UserId = id });
            player.chat = chat;
        }

        internal void Tick() { chat.Service(); EngineLoop.Later(Tick); }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            string text = message as string;
            if (sender == chat.UserId || text == null) return;
            player.chatReceived.Add(text);
            if (!text.StartsWith("invite,")) return;
            if (accepts) player.JoinRoom(text.Substring("invite,".Length));
            else chat.SendPrivateMessage(sender, "decline,", true);
        }

        public void OnConnected() { chat.SetOnlineStatus(ExitGames.Client.Photon.Chat.ChatUserStatus.Online); }
        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
    }

    /// <summary>Every room on the server.</summary>
    public static IReadOnlyList<Room> Rooms => rooms;
    /// <summary>The RPCs the local client sent to other players, in order.</summary>
    public static IReadOnlyList<SentRpc> SentRpcs => sent;
    /// <summary>What the local OnPhotonSerializeView calls wrote, in order.</summary>
    public static IReadOnlyList<SerializedValues> Written => written;

    internal static Room Find(string name) => rooms.FirstOrDefault(r => r.Name == name);
    internal static Room FindRandom() => rooms.FirstOrDefault(r => r.IsVisible && r.CanJoin);
}

/// <summary>Stand-in control (not PUN API): another player on the server, driven by a test.</summary>
public sealed class RemotePlayer
{
    internal RemotePlayer(string nickName) { Player = new PhotonPlayer(nickName, false); }

    public PhotonPlayer Player { get; }
    public Room Room => Player.room;
    public bool IsMasterClient => Player.IsMasterClient;
    internal ExitGames.Client.Photon.Chat.ChatClient chat;
    internal readonly List<string> chatReceived = new List<string>();

    /// <summary>Sends a private chat message to a user; only a player in chat (an answering friend) can.</summary>
    public bool SendPrivateMessage(string target, string text) =>
        (chat ?? throw new InvalidOperationException("The remote player " + Player + " is not in chat.")).SendPrivateMessage(target, text, true);

    /// <summary>Creates a room (a new name when null) and enters it; false when it exists or this player is in a room.</summary>
    public bool CreateRoom(string roomName, RoomOptions options) =>
        (roomName == null || PhotonCloud.Find(roomName) == null) && Enter(new Room(roomName ?? Guid.NewGuid().ToString(), options), true);

    /// <summary>Joins a room by name; false when it does not exist, is closed or full.</summary>
    public bool JoinRoom(string roomName) => Enter(PhotonCloud.Find(roomName), false);

    /// <summary>Joins an open visible room with space, as the quick game does; false when there is none.</summary>
    public bool JoinRandomRoom() => Enter(PhotonCloud.FindRandom(), false);

    public void LeaveRoom() { Room?.Remove(Player); }

    public void Disconnect() { LeaveRoom(); PhotonCloud.remotes.Remove(this); }

    bool Enter(Room r, bool created)
    {
        if (Room != null || !PhotonCloud.remotes.Contains(this) || r == null || !created && !r.CanJoin) return false;
        if (created) PhotonCloud.rooms.Add(r);
        r.Add(Player);
        if (PhotonNetwork.room == r) PhotonNetwork.Receive(() => PhotonNetwork.Send("OnPhotonPlayerConnected", Player));
        return true;
    }

    /// <summary>Sends an RPC to the local client's view with this id.</summary>
    public void Rpc(int viewID, string method, params object[] args)
    {
        args = args ?? new object[0];
        ToLocal(() =>
        {
            var v = PhotonView.Find(viewID);
            if (v) PhotonView.Execute(v, method, args, Player);
            else Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + viewID + " but this PhotonView does not exist!");
        });
    }

    /// <summary>Sends an RPC to every local view whose object has a [PunRPC] method of that name.</summary>
    public void RpcToScene(string method, params object[] args)
    {
        args = args ?? new object[0];
        ToLocal(() =>
        {
            var views = UnityEngine.Object.FindObjectsOfType<PhotonView>()
                .Where(v => v.GetComponents<MonoBehaviour>().Any(m => m && PhotonView.RpcMethod(m.GetType(), method, args, out _) != null)).ToList();
            if (views.Count == 0) Debug.LogWarning("Received RPC \"" + method + "\" but no PhotonView has it.");
            foreach (var v in views) if (v) PhotonView.Execute(v, method, args, Player);
        });
    }

    /// <summary>Sends serialized values for the local view with this id; its OnPhotonSerializeView reads them.</summary>
    public void Serialize(int viewID, params object[] values)
    {
        ToLocal(() =>
        {
            var v = PhotonView.Find(viewID);
            if (v) v.Serialize(new PhotonStream(false, values), Player);
        });
    }

    void ToLocal(Action a)
    {
        if (Room == null || PhotonNetwork.room != Room) throw new InvalidOperationException("The remote player " + Player + " is not in the local client's room.");
        PhotonNetwork.Receive(a);
    }
}
