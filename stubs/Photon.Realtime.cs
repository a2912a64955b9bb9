// Stand-in for Photon Realtime and ExitGames.Client.Photon: the room, its players, event callbacks and
// the options and data of RaiseEvent, kept in this one process (see Photon.Pun.cs for the network side).
using System;
using System.Collections.Generic;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        public Player(string nickName, int actorNumber)
        {
            NickName = nickName;
            ActorNumber = actorNumber;
            UserId = Guid.NewGuid().ToString();
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public string UserId { get; set; }
        public bool IsLocal => ReferenceEquals(this, PhotonNetwork.LocalPlayer);
        public bool IsMasterClient
        {
            get
            {
                Room room = PhotonNetwork.CurrentRoom;
                return room != null && room.MasterClientId == ActorNumber && room.GetPlayer(ActorNumber) == this;
            }
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class Room
    {
        public string Name { get; set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }

        /// <summary>findMaster: an actor number of 0 stands for the master client.</summary>
        public Player GetPlayer(int id, bool findMaster = false)
        {
            if (findMaster && id == 0) id = MasterClientId;
            return Players.TryGetValue(id, out Player player) ? player : null;
        }
    }

    public interface IOnEventCallback
    {
        void OnEvent(ExitGames.Client.Photon.EventData photonEvent);
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    /// <summary>
    /// RaiseEventOptions here carries only Receivers and TargetActors, and no code in this file
    /// acts on them; Photon's class also has caching, interest-group and flag options.
    /// </summary>
    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }
}

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData { get; set; }
        public int Sender { get; set; }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public bool Reliability;
    }
}
