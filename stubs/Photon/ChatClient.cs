// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat, a chat server): chat clients of this
// process talk through an in-process server. As in Photon Chat, every callback reaches the
// listener only from Service(): Connect completes on a later Service() call; private messages reach
// the target's clients (and echo to the sender) on their next Service(); status changes reach the
// clients that added that user as a friend. A test acts as a friend with its own ChatClient.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon.Chat
{
    public enum CustomAuthenticationType : byte { Custom = 0, Steam = 1, Facebook = 2, None = byte.MaxValue }

    public class AuthenticationValues
    {
        public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
        public string UserId { get; set; }
    }

    public static class ChatUserStatus
    {
        public const int Offline = 0, Invisible = 1, Online = 2, Away = 3, DND = 4, LFG = 5, Playing = 6;
    }

    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatClient
    {
        static readonly List<ChatClient> online = new List<ChatClient>();
        readonly IChatClientListener listener;
        readonly List<Action> inbox = new List<Action>();
        readonly HashSet<string> friends = new HashSet<string>();
        int status;

        static ChatClient() { UnityEngine.EngineLoop.resetHooks.Add(online.Clear); }

        public ChatClient(IChatClientListener listener) { this.listener = listener; }

        public string UserId { get; private set; }
        public ChatState State { get; private set; }
        public bool CanChat => State == ChatState.ConnectedToFrontEnd;

        /// <summary>
        /// appVersion is ignored here, whereas Photon Chat keeps clients with different app
        /// versions apart.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State == ChatState.ConnectingToFrontEnd || State == ChatState.ConnectedToFrontEnd) return false;
            if (string.IsNullOrEmpty(appId)) { inbox.Add(() => listener.DebugReturn(DebugLevel.ERROR, "Connect failed: no chat app id.")); return false; }
            UserId = authValues?.UserId ?? Guid.NewGuid().ToString();
            State = ChatState.ConnectingToFrontEnd;
            inbox.Add(() =>
            {
                if (State != ChatState.ConnectingToFrontEnd) return;
                State = ChatState.ConnectedToFrontEnd;
                status = ChatUserStatus.Online;
                online.Add(this);
                Broadcast();
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        /// <summary>Delivers the callbacks that arrived before this call.</summary>
        public void Service()
        {
            for (int n = inbox.Count; n > 0 && inbox.Count > 0; n--)
            {
                var a = inbox[0];
                inbox.RemoveAt(0);
                a();
            }
        }

        public void Disconnect()
        {
            if (State == ChatState.Disconnected || State == ChatState.Uninitialized) return;
            if (online.Remove(this)) { status = ChatUserStatus.Offline; Broadcast(); }
            State = ChatState.Disconnected;
            friends.Clear();
            inbox.Add(() => { listener.OnChatStateChange(ChatState.Disconnected); listener.OnDisconnected(); });
        }

        public bool SetOnlineStatus(int status)
        {
            if (!CanChat) return false;
            this.status = status;
            Broadcast();
            return true;
        }

        /// <summary>Follows these users' status; those online report theirs on a later Service().</summary>
        public bool AddFriends(string[] friends)
        {
            if (!CanChat || friends == null || friends.Length == 0) { inbox.Add(() => listener.DebugReturn(DebugLevel.ERROR, "AddFriends failed: not connected or no friends given.")); return false; }
            foreach (var f in friends.Where(f => f != null && this.friends.Add(f)))
            {
                var c = online.FirstOrDefault(x => x.UserId == f);
                if (c != null) { int s = c.status; inbox.Add(() => listener.OnStatusUpdate(f, s, false, null)); }
            }
            return true;
        }

        /// <summary>
        /// The encrypt flag is ignored in this stub, whereas Photon Chat sends the message
        /// encrypted when the flag is set.
        /// </summary>
        public bool SendPrivateMessage(string target, object message, bool encrypt)
        {
            if (!CanChat || string.IsNullOrEmpty(target)) return false;
            string sender = UserId, channel = UserId + ":" + target;
            foreach (var c in online.Where(x => x.UserId == target || x == this).ToList())
                c.inbox.Add(() => c.listener.OnPrivateMessage(sender, message, channel));
            return true;
        }

        void Broadcast()
        {
            string user = UserId; int s = status;
            foreach (var c in online.Where(x => x != this && x.friends.Contains(user)).ToList())
                c.inbox.Add(() => c.listener.OnStatusUpdate(user, s, false, null));
        }
    }
}
