// Stand-in for Photon PUN (PhotonNetwork, PhotonView, MonoBehaviourPun, [PunRPC]), offline in one process:
// the room and its players live here, an RPC runs the [PunRPC] method on the view's GameObject, an event
// reaches this process's callback targets when it is among the receivers and is recorded in
// PhotonStandIn.SentEvents; PhotonStandIn is the stand-in-only control a host or test uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public PhotonMessageInfo(Photon.Realtime.Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            SentServerTimestamp = timestamp;
            photonView = view;
        }
        public readonly Photon.Realtime.Player Sender;
        public readonly int SentServerTimestamp;
        public readonly PhotonView photonView;
    }

    public static class PhotonNetwork
    {
        /// <summary>Builds the GameObject for a prefab name; the game stand-in sets it (its item registry).</summary>
        public static Func<string, Vector3, Quaternion, GameObject> PrefabFactory;

        internal static readonly List<object> CallbackTargets = new List<object>();
        internal static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        static int lastViewId = 1000;

        public static Room CurrentRoom { get; internal set; }
        public static Photon.Realtime.Player LocalPlayer { get; internal set; } = new Photon.Realtime.Player("", -1);
        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient => LocalPlayer.IsMasterClient;
        public static Photon.Realtime.Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }

        public static Photon.Realtime.Player[] PlayerList =>
            CurrentRoom == null ? new Photon.Realtime.Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !CallbackTargets.Contains(target)) CallbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => CallbackTargets.Remove(target);

        /// <summary>
        /// Events reach only this process: each one is recorded in PhotonStandIn.SentEvents and
        /// never sent on, so no other client gets it. Local callbacks run at once, inside this
        /// call, where PUN delivers the sender's own copy only when the server echoes it back.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            RaiseEventOptions options = raiseEventOptions ?? RaiseEventOptions.Default;
            var sent = new PhotonStandIn.SentEvent(eventCode, eventContent, options, sendOptions, LocalPlayer.ActorNumber);
            PhotonStandIn.SentEvents.Add(sent);
            bool toLocal = options.TargetActors != null
                ? Array.IndexOf(options.TargetActors, LocalPlayer.ActorNumber) >= 0
                : options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (toLocal)
            {
                EventData data = sent.ToEventData();
                foreach (object target in CallbackTargets.ToArray())
                    (target as IOnEventCallback)?.OnEvent(data);
            }
            return true;
        }

        public static PhotonView GetPhotonView(int viewID) => PhotonView.Find(viewID);

        /// <summary>
        /// The group and data arguments are ignored, so the object joins no interest group and
        /// carries no instantiation data. It exists only in this process, where PUN would create it
        /// on every client in the room.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
                return null;
            }
            return Spawn(prefabName, position, rotation, LocalPlayer);
        }

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("Failed to InstantiateRoomObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
                return null;
            }
            return Spawn(prefabName, position, rotation, null);
        }

        static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, Photon.Realtime.Player owner)
        {
            // PUN takes prefabs from its PrefabPool (Resources by default). Here the name goes to
            // PrefabFactory instead, and with no factory set every spawn fails with this error.
            GameObject go = PrefabFactory?.Invoke(prefabName, position, rotation);
            if (go == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is known.");
                return null;
            }
            foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
                view.Owner = owner;
            return go;
        }

        /// <summary>
        /// Any object is destroyed here, with no ownership check and no message to other clients.
        /// PUN lets only the owner, or the master client for room objects, network-destroy an
        /// object, and logs an error otherwise.
        /// </summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo != null) UnityEngine.Object.Destroy(targetGo);
        }

        /// <summary>
        /// Ids come from one shared counter starting above 1000 and are never handed out twice. PUN
        /// instead gives each actor its own block of view ids.
        /// </summary>
        internal static int AllocateViewID()
        {
            do lastViewId++; while (Views.ContainsKey(lastViewId));
            return lastViewId;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        int viewId;

        public int ViewID
        {
            get => viewId;
            set { Unregister(); viewId = value; Register(); }
        }

        /// <summary>The owning player; null for a room object, which the master client controls.</summary>
        public Photon.Realtime.Player Owner { get; set; }

        public bool IsMine => Owner != null ? Owner.IsLocal : PhotonNetwork.IsMasterClient;

        public static PhotonView Find(int viewID) =>
            PhotonNetwork.Views.TryGetValue(viewID, out PhotonView view) && view != null ? view : null;

        void Awake()
        {
            // A view with no id, or one whose id clashes with another live view, gets a fresh id
            // here on Awake. In PUN a view's id comes from the scene or from network
            // instantiation.
            if (viewId == 0 || (PhotonNetwork.Views.TryGetValue(viewId, out PhotonView other) && other != this && other != null))
                viewId = PhotonNetwork.AllocateViewID();
            Register();
        }

        void OnDestroy() => Unregister();

        void Register()
        {
            if (viewId != 0) PhotonNetwork.Views[viewId] = this;
        }

        void Unregister()
        {
            if (PhotonNetwork.Views.TryGetValue(viewId, out PhotonView v) && ReferenceEquals(v, this))
                PhotonNetwork.Views.Remove(viewId);
        }

        /// <summary>Runs the [PunRPC] method of that name on this GameObject's behaviours when the target includes this client.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not executed.");
                return;
            }
            // No remote client exists, so Others runs nothing, and All and MasterClient reach only
            // this process. PUN would also send the call to the other clients.
            if (target == RpcTarget.Others || (target == RpcTarget.MasterClient && !PhotonNetwork.IsMasterClient)) return;
            parameters ??= new object[0];
            // The timestamp is this machine's Environment.TickCount at the call, not the server
            // time PUN stamps on a message.
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, Environment.TickCount, this);
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters, out bool wantsInfo);
                if (method == null) continue;
                found = true;
                object[] args = parameters;
                if (wantsInfo) { args = new object[parameters.Length + 1]; parameters.CopyTo(args, 0); args[parameters.Length] = info; }
                try { method.Invoke(behaviour, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + viewId + " has no (non-static) method \"" + methodName
                    + "\" marked with the [PunRPC] attribute that takes " + parameters.Length + " matching parameters.");
        }

        static MethodInfo FindRpc(Type type, string name, object[] args, out bool wantsInfo)
        {
            wantsInfo = false;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    bool info = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                    if (ps.Length != args.Length && !info) continue;
                    bool fits = true;
                    for (int i = 0; i < args.Length && fits; i++)
                        fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    if (!fits) continue;
                    wantsInfo = info;
                    return m;
                }
            }
            return null;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    /// <summary>Stand-in-only control of the offline room: who is in it, who is local and master, what was sent.</summary>
    public static class PhotonStandIn
    {
        public sealed class SentEvent
        {
            public SentEvent(byte code, object content, RaiseEventOptions options, SendOptions sendOptions, int sender)
            {
                Code = code; Content = content; Options = options; SendOptions = sendOptions; Sender = sender;
            }
            public byte Code { get; }
            public object Content { get; }
            public RaiseEventOptions Options { get; }
            public SendOptions SendOptions { get; }
            public int Sender { get; }
            /// <summary>The event as a receiving client gets it.</summary>
            public EventData ToEventData() => new EventData { Code = Code, CustomData = Content, Sender = Sender };
        }

        static int nextActor = 1;

        public static List<SentEvent> SentEvents { get; } = new List<SentEvent>();

        /// <summary>Joins a new room as master; the first nickname is the local player, actor numbers 1..n.</summary>
        public static Room OpenRoom(params string[] nickNames)
        {
            nextActor = 1;
            PhotonNetwork.CurrentRoom = new Room { Name = "StandInRoom", MasterClientId = 1 };
            if (nickNames == null || nickNames.Length == 0) nickNames = new[] { PhotonNetwork.NickName };
            foreach (string nick in nickNames) AddPlayer(nick);
            PhotonNetwork.LocalPlayer = PhotonNetwork.CurrentRoom.Players[1];
            return PhotonNetwork.CurrentRoom;
        }

        public static Photon.Realtime.Player AddPlayer(string nickName)
        {
            Room room = PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("No room is open.");
            var player = new Photon.Realtime.Player(nickName, nextActor++);
            room.Players[player.ActorNumber] = player;
            return player;
        }

        /// <summary>The player leaves; the lowest remaining actor becomes master if the master left.</summary>
        public static void RemovePlayer(Photon.Realtime.Player player)
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null || player == null || !room.Players.Remove(player.ActorNumber)) return;
            if (player.IsLocal) { LeaveRoom(); return; }
            if (room.MasterClientId == player.ActorNumber && room.Players.Count > 0) room.MasterClientId = room.Players.Keys.Min();
        }

        /// <summary>Makes this process the client of that actor, as master or not.</summary>
        public static void SetLocalPlayer(int actorNumber, bool isMaster)
        {
            Room room = PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("No room is open.");
            PhotonNetwork.LocalPlayer = room.GetPlayer(actorNumber) ?? throw new ArgumentException("No player #" + actorNumber + " in the room.");
            if (isMaster) room.MasterClientId = actorNumber;
            else if (room.MasterClientId == actorNumber)
            {
                int[] others = room.Players.Keys.Where(a => a != actorNumber).ToArray();
                if (others.Length == 0) throw new InvalidOperationException("The only player must be the master client.");
                room.MasterClientId = others.Min();
            }
        }

        public static void LeaveRoom()
        {
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.LocalPlayer = new Photon.Realtime.Player(PhotonNetwork.NickName, -1);
        }

        /// <summary>Out of any room, no callback targets, no recorded events.</summary>
        public static void Reset()
        {
            LeaveRoom();
            PhotonNetwork.LocalPlayer = new Photon.Realtime.Player("", -1);
            PhotonNetwork.CallbackTargets.Clear();
            SentEvents.Clear();
        }
    }
}
