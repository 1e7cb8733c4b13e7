// Stand-in for UNet's NetworkClient and ClientScene: the client's connection to the host (a TCP
// socket, or on the host the in-process pair), its ready state, and the objects the server spawned.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        internal static NetworkClient s_Current;
        internal readonly NetworkManager m_Manager;

        public static bool active => s_Current != null;
        public NetworkConnection connection { get; }
        public bool isConnected { get; private set; }
        internal bool IsLocal => connection is ULocalConnectionToServer;

        /// <summary>
        /// Only one client exists at a time in this stub, because a new one shuts the previous one
        /// down first. UNet keeps every client in NetworkClient.allClients and lets several run at
        /// once.
        /// </summary>
        private NetworkClient(NetworkManager manager, NetworkConnection connection)
        {
            s_Current?.Shutdown();
            m_Manager = manager;
            this.connection = connection;
            s_Current = this;
            NetworkLoop.Hook();
        }

        internal static NetworkClient Connect(NetworkManager manager, string address, int port) => new NetworkClient(manager, SocketConnection.Connect(address, port));
        internal static NetworkClient ConnectLocal(NetworkManager manager) => new NetworkClient(manager, NetworkServer.AddLocalClient());

        internal void Update()
        {
            connection.Poll();
            while (s_Current == this && connection.Inbox.Count > 0) NetworkLoop.Handle(Handle, connection.Inbox.Dequeue());
        }

        private void Handle(NetworkReader reader, short type)
        {
            // This stub handles a fixed set of message types. UNet dispatches through handlers
            // that code registers with RegisterHandler, so here a custom message type only reaches
            // the error below.
            switch (type)
            {
                case Msg.Connect:
                    isConnected = true;
                    m_Manager.OnClientConnect(connection);
                    break;
                case Msg.Disconnect:
                    isConnected = false;
                    var error = reader.ReadInt32();
                    if (error != 0) m_Manager.OnClientError(connection, error);
                    m_Manager.OnClientDisconnect(connection);
                    break;
                case Msg.Spawn:
                    ClientScene.Spawn(reader);
                    break;
                case Msg.Destroy:
                    ClientScene.Destroy(reader.ReadNetworkId());
                    break;
                case Msg.UpdateVars:
                    var changed = ClientScene.Find(reader.ReadNetworkId());
                    if (changed == null) break;
                    foreach (var b in changed.Behaviours) b.OnDeserialize(reader, false);
                    break;
                case Msg.Rpc:
                    var hash = (int)reader.ReadPackedUInt32();
                    var netId = reader.ReadNetworkId();
                    var target = ClientScene.Find(netId);
                    if (target == null) Debug.LogWarning($"Could not find target object with netId {netId} for RPC {hash}");
                    else NetworkBehaviour.Invoke(target, hash, false, reader);
                    break;
                default:
                    Debug.LogError($"Unknown message type {type} from the server");
                    break;
            }
        }

        /// <summary>Closes the connection without callbacks; a remote client's spawned objects are destroyed.</summary>
        internal void Shutdown()
        {
            if (s_Current != this) return;
            s_Current = null;
            connection.Close();
            ClientScene.Clear(!IsLocal);
        }
    }

    public static class ClientScene
    {
        private static readonly Dictionary<uint, NetworkIdentity> s_Objects = new Dictionary<uint, NetworkIdentity>();
        internal static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        public static NetworkConnection readyConnection { get; private set; }

        internal static void Ready(NetworkConnection conn)
        {
            if (readyConnection != null)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return;
            }
            readyConnection = conn;
            conn.isReady = true;
            conn.Send(Msg.Start(Msg.Ready).ToArray(), 0);
        }

        /// <summary>
        /// With no ready connection this throws a NullReferenceException, where UNet's AddPlayer
        /// logs an error and returns false. UNet also rejects a negative playerControllerId, which
        /// is sent here unchecked.
        /// </summary>
        internal static void AddPlayer(short playerControllerId)
        {
            var message = Msg.Start(Msg.AddPlayer);
            message.WritePackedUInt32((uint)playerControllerId);
            readyConnection.Send(message.ToArray(), 0);
        }

        /// <summary>On the host the client shares the server's objects.</summary>
        internal static NetworkIdentity Find(NetworkInstanceId netId)
        {
            if (NetworkClient.s_Current != null && NetworkClient.s_Current.IsLocal) return NetworkServer.Find(netId);
            return s_Objects.TryGetValue(netId.Value, out var identity) ? identity : null;
        }

        /// <summary>Instantiates the registered prefab, applies the initial state, then runs the start callbacks.</summary>
        internal static void Spawn(NetworkReader reader)
        {
            var netId = reader.ReadNetworkId();
            var assetId = reader.ReadString();
            var position = reader.ReadVector3();
            var rotation = reader.ReadQuaternion();
            var owned = reader.ReadBoolean();
            var localPlayer = reader.ReadBoolean();
            if (!s_Prefabs.TryGetValue(assetId, out var prefab))
            {
                Debug.LogError($"Failed to spawn server object netId {netId}: no prefab '{assetId}' is registered on the NetworkManager.");
                return;
            }
            var identity = Object.Instantiate(prefab, position, rotation).GetComponent<NetworkIdentity>();
            identity.m_NetId = netId;
            identity.m_IsClient = true;
            identity.m_HasAuthority = owned;
            identity.m_IsLocalPlayer = localPlayer;
            s_Objects[netId.Value] = identity;
            var behaviours = identity.Behaviours;
            foreach (var b in behaviours) b.OnDeserialize(reader, true);
            foreach (var b in behaviours) b.OnStartClient();
            if (owned) foreach (var b in behaviours) b.OnStartAuthority();
            if (localPlayer) foreach (var b in behaviours) b.OnStartLocalPlayer();
        }

        internal static void Destroy(NetworkInstanceId netId)
        {
            if (s_Objects.Remove(netId.Value, out var identity) && identity) Object.Destroy(identity.gameObject);
        }

        internal static void Forget(NetworkIdentity identity)
        {
            if (s_Objects.TryGetValue(identity.netId.Value, out var known) && ReferenceEquals(known, identity)) s_Objects.Remove(identity.netId.Value);
        }

        internal static void Clear(bool destroyObjects)
        {
            if (destroyObjects)
                foreach (var identity in s_Objects.Values.ToList())
                    if (identity) Object.Destroy(identity.gameObject);
            s_Objects.Clear();
            readyConnection = null;
        }
    }
}
