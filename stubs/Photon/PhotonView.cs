// Stand-in for PUN 2's networked-object side (Photon.Pun): PhotonView (a ViewID, its owner, RPCs
// by method name), the [PunRPC] attribute, RpcTarget, IPunObservable with PhotonStream and
// PhotonMessageInfo, and the MonoBehaviourPun / MonoBehaviourPunCallbacks base classes.
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        /// <summary>Runs here at once and is sent to the others in the room.</summary>
        All,
        /// <summary>Sent to the others in the room only.</summary>
        Others,
    }

    /// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    /// <summary>A component whose state the owner writes and the others read, at SerializationRate.</summary>
    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>Who sent an RPC or a serialized view, and when.</summary>
    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public readonly double SentServerTime;

        public PhotonMessageInfo(Player sender, double sentServerTime, PhotonView view)
        {
            Sender = sender;
            SentServerTime = sentServerTime;
            photonView = view;
        }

        public override string ToString() => $"[PhotonMessageInfo: Sender='{Sender}' Senttime={SentServerTime}]";
    }

    /// <summary>The values of one view's serialization: written in order by the owner, read in order by the others.</summary>
    public class PhotonStream
    {
        private readonly List<object> m_data;
        private int m_next;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            m_data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public int Count => m_data.Count;

        public void SendNext(object obj)
        {
            if (!IsWriting)
            {
                Debug.LogError("Error: you cannot write/send to a stream that's in reading mode!");
                return;
            }
            m_data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                Debug.LogError("Error: you cannot read this stream that you are writing!");
                return null;
            }
            if (m_next >= m_data.Count) throw new IndexOutOfRangeException($"PhotonStream: read item {m_next + 1} of {m_data.Count}");
            return m_data[m_next++];
        }

        public object[] ToArray() => m_data.ToArray();
    }

    /// <summary>
    /// Identifies a networked object on every client by ViewID. PhotonNetwork.Instantiate gives
    /// the ids (creator's actor number * 1000 + n) and the owner before the object wakes; a view
    /// placed in a scene keeps the ViewID its scene data sets (1..999) and belongs to the room.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        [SerializeField] private int m_viewId;

        internal int m_ownerActorNr;
        internal bool m_instantiated;
        internal bool m_registered;

        public int ViewID
        {
            get { return m_viewId; }
            set
            {
                if (m_viewId == value) return;
                if (m_registered) PhotonNetwork.UnregisterView(this);
                m_viewId = value;
                if (m_awoken && value != 0) PhotonNetwork.RegisterView(this);
            }
        }

        /// <summary>The data given to PhotonNetwork.Instantiate, on every client.</summary>
        public object[] InstantiationData { get; internal set; }

        public int OwnerActorNr => m_ownerActorNr;
        public Player Owner => PhotonNetwork.FindPlayer(m_ownerActorNr);
        public bool IsRoomView => m_ownerActorNr == 0;

        /// <summary>Owned here; outside a room every object is this client's own.</summary>
        public bool IsMine
        {
            get
            {
                if (!PhotonNetwork.InRoom) return true;
                return m_ownerActorNr == 0 ? PhotonNetwork.IsMasterClient : m_ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;
            }
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.RpcCall(this, methodName, target, parameters ?? new object[0]);

        private void Awake()
        {
            if (m_viewId != 0) PhotonNetwork.RegisterView(this);
        }

        private void OnDestroy() => PhotonNetwork.UnregisterView(this);

        public override string ToString() => $"View {ViewID} on {(gameObject != null ? gameObject.name : "null")} {(IsRoomView ? "(scene)" : "")}";
    }

    /// <summary>A MonoBehaviour with a cached photonView.</summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView m_photonView;

        public PhotonView photonView
        {
            get
            {
                if (m_photonView == null) m_photonView = GetComponent<PhotonView>();
                return m_photonView;
            }
        }
    }

    /// <summary>Receives every Photon callback while enabled (registered in OnEnable, removed in OnDisable).</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }
}
