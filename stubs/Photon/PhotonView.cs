// Stand-in for Photon PUN classic (a game server): PhotonView with RPCs and view serialization,
// PhotonStream, PhotonMessageInfo, the [PunRPC] attribute, Photon.MonoBehaviour and
// Photon.PunBehaviour. Local RPC targets run the [PunRPC] method (private ones too) on the scripts
// of the view's object; targets meaning other players go to the in-process server (PhotonCloud),
// where a test reads them. OnPhotonSerializeView is called with a writing stream at
// sendRateOnSerialize while other players share the room, and with a reading stream when another
// player has sent values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view) { this.sender = sender; this.timestamp = timestamp; photonView = view; }
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;
}

public class PhotonStream
{
    readonly List<object> data;
    int next;
    internal PhotonStream(bool write, object[] incoming) { isWriting = write; data = incoming == null ? new List<object>() : incoming.ToList(); }
    public bool isWriting { get; }
    public bool isReading => !isWriting;
    public int Count => data.Count;
    public void SendNext(object obj)
    {
        if (!isWriting) { Debug.LogError("Error: you cannot write/send to a stream that is being read."); return; }
        data.Add(obj);
    }
    public object ReceiveNext()
    {
        if (isWriting) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        if (next >= data.Count) throw new IndexOutOfRangeException("ReceiveNext() read past the " + data.Count + " value(s) sent.");
        return data[next++];
    }
    public object[] ToArray() => data.ToArray();
}

public class PhotonView : Photon.MonoBehaviour
{
    [SerializeField] int viewIdValue;
    float nextSerialize;

    /// <summary>Scene views get the next free id on Awake unless the scene set one.</summary>
    public int viewID { get => viewIdValue; set => viewIdValue = value; }

    void Awake()
    {
        if (viewIdValue != 0) return;
        do viewIdValue = ++PhotonCloud.lastViewId; while (FindObjectsOfType<PhotonView>().Any(v => v != this && v.viewIdValue == viewIdValue));
    }

    public static PhotonView Find(int viewID) => FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewIdValue == viewID);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        parameters = parameters ?? new object[0];
        bool local = target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient;
        bool viaServer = target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer;
        bool toOthers = target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient;
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPC \"" + methodName + "\" is not sent: the client is not in a room.");
            if (local || viaServer) Execute(this, methodName, parameters, PhotonNetwork.player);
            return;
        }
        if (toOthers) PhotonCloud.sent.Add(new SentRpc(viewIdValue, methodName, parameters.Select(p => p is Array a ? a.Clone() : p).ToArray(), target));
        if (local) Execute(this, methodName, parameters, PhotonNetwork.player);
        else if (viaServer) PhotonNetwork.Receive(() => { if (this) Execute(this, methodName, parameters, PhotonNetwork.player); });
    }

    void Update()
    {
        // Every view writes its values here while other players share the room, whoever owns it;
        // PUN sends serialized values only from views the local client owns whose synchronization
        // is not Off.
        if (!PhotonNetwork.inRoom || PhotonNetwork.otherPlayers.Length == 0 || Time.unscaledTime < nextSerialize) return;
        nextSerialize = Math.Max(nextSerialize + 1f / Math.Max(1, PhotonNetwork.sendRateOnSerialize), Time.unscaledTime);
        var stream = new PhotonStream(true, null);
        Serialize(stream, PhotonNetwork.player);
        if (stream.Count > 0) PhotonCloud.written.Add(new SerializedValues(viewIdValue, stream.ToArray()));
    }

    internal void Serialize(PhotonStream stream, PhotonPlayer sender)
    {
        var info = new PhotonMessageInfo(sender, PhotonNetwork.time, this);
        // Every script on the object that has OnPhotonSerializeView is called; PUN calls only the
        // components listed as the view's observed components.
        foreach (var mb in GetComponents<MonoBehaviour>())
            if (mb && EngineLoop.FindMethod(mb.GetType(), "OnPhotonSerializeView") != null)
                EngineLoop.Call(mb, "OnPhotonSerializeView", stream, info);
    }

    /// <summary>Runs a [PunRPC] method of that name, taking these arguments, on each script of the view's object.</summary>
    internal static void Execute(PhotonView view, string method, object[] args, PhotonPlayer sender)
    {
        bool found = false;
        foreach (var mb in view.GetComponents<MonoBehaviour>())
        {
            if (!mb) continue;
            var m = RpcMethod(mb.GetType(), method, args, out bool withInfo);
            if (m == null) continue;
            found = true;
            var a = withInfo ? args.Concat(new object[] { new PhotonMessageInfo(sender, PhotonNetwork.time, view) }).ToArray() : args;
            try { m.Invoke(mb, a); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + view.viewIdValue + " has no method \"" + method + "\" marked with the [PunRPC] attribute that takes "
                + args.Length + " argument(s): " + string.Join(", ", args.Select(x => x?.GetType().Name ?? "null")));
    }

    internal static MethodInfo RpcMethod(Type type, string name, object[] args, out bool withInfo)
    {
        withInfo = false;
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                var ps = m.GetParameters();
                withInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                int n = withInfo ? ps.Length - 1 : ps.Length;
                if (n == args.Length && Enumerable.Range(0, n).All(i => args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i])))
                    return m;
            }
        return null;
    }
}

namespace Photon
{
    /// <summary>A MonoBehaviour with a shortcut to the PhotonView on its object.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    /// <summary>A MonoBehaviour that overrides the PUN callbacks it needs.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnUpdatedFriendList() { }
    }
}
