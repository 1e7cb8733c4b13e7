// Stand-in for UNet's NetworkServer: a TCP listener on this machine's loopback interface at the
// manager's port, the connections (indexed by connectionId, the host's local client at 0, a null
// where a client left), the spawned objects, commands in, and SyncVar changes out every frame.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        private static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        private static readonly Dictionary<uint, NetworkIdentity> s_Objects = new Dictionary<uint, NetworkIdentity>();
        private static Socket s_Listener;
        private static uint s_NextNetId = 1;
        internal static NetworkManager s_Manager;

        public static bool active { get; private set; }
        public static bool localClientActive { get; private set; }
        public static ReadOnlyCollection<NetworkConnection> connections => s_Connections.AsReadOnly();

        internal static bool Listen(NetworkManager manager, int port)
        {
            Shutdown();
            try
            {
                s_Listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Binds only to the loopback address, so only processes on this machine can
                // connect; the real NetworkServer listens on every interface by default.
                s_Listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
                s_Listener.Listen(16);
            }
            catch (SocketException e)
            {
                Debug.LogError($"StartServer listen failed on port {port}: {e.SocketErrorCode}");
                s_Listener.Close();
                s_Listener = null;
                return false;
            }
            s_Manager = manager;
            active = true;
            NetworkLoop.Hook();
            return true;
        }

        /// <summary>The host's own client: an in-process connection pair, connection id 0.</summary>
        internal static ULocalConnectionToServer AddLocalClient()
        {
            var toClient = new ULocalConnectionToClient { connectionId = 0 };
            var toServer = new ULocalConnectionToServer { Peer = toClient };
            toClient.Peer = toServer;
            SetConnection(toClient);
            localClientActive = true;
            toClient.Inbox.Enqueue(Msg.Start(Msg.Connect).ToArray());
            toServer.Inbox.Enqueue(Msg.Start(Msg.Connect).ToArray());
            return toServer;
        }

        public static void Reset() => Shutdown();

        /// <summary>Closes every connection without callbacks and destroys the spawned objects.</summary>
        internal static void Shutdown()
        {
            s_Listener?.Close();
            s_Listener = null;
            foreach (var conn in s_Connections) conn?.Close();
            s_Connections.Clear();
            foreach (var identity in s_Objects.Values.ToList())
                if (identity) Object.Destroy(identity.gameObject);
            s_Objects.Clear();
            active = localClientActive = false;
            s_Manager = null;
            s_NextNetId = 1;
        }

        public static void Spawn(GameObject obj) => SpawnObject(obj, null, false);

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (conn == null || !conn.isReady)
            {
                Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
                return false;
            }
            return SpawnObject(obj, conn, false);
        }

        internal static void AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            if (SpawnObject(player, conn, true)) conn.players.Add(player.GetComponent<NetworkIdentity>());
        }

        /// <summary>Gives the object the next net id, runs its start callbacks, and sends it to the ready clients.</summary>
        private static bool SpawnObject(GameObject obj, NetworkConnection owner, bool player)
        {
            if (!active)
            {
                Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
                return false;
            }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null || string.IsNullOrEmpty(identity.m_AssetId))
            {
                Debug.LogError($"SpawnObject {obj}: it needs a NetworkIdentity and to be an instance of a prefab registered on the NetworkManager.");
                return false;
            }
            identity.m_NetId = new NetworkInstanceId(s_NextNetId++);
            identity.m_IsServer = true;
            identity.m_Owner = owner;
            identity.m_IsPlayer = player;
            identity.m_HasAuthority = owner == null || owner is ULocalConnectionToClient;
            identity.m_IsLocalPlayer = player && owner is ULocalConnectionToClient;
            s_Objects[identity.netId.Value] = identity;
            var behaviours = identity.Behaviours;
            foreach (var b in behaviours) b.OnStartServer();
            // The host's client shares the server's objects, so no spawn message goes to it.
            if (localClientActive)
            {
                identity.m_IsClient = true;
                foreach (var b in behaviours) b.OnStartClient();
            }
            if (identity.m_HasAuthority) foreach (var b in behaviours) b.OnStartAuthority();
            if (identity.m_IsLocalPlayer) foreach (var b in behaviours) b.OnStartLocalPlayer();
            foreach (var conn in Remote()) SendSpawn(identity, conn);
            return true;
        }

        /// <summary>Destroys the connection's players and the objects it has authority over.</summary>
        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (var identity in s_Objects.Values.Where(o => o.m_Owner == conn).ToList())
            {
                Unspawn(identity);
                Object.Destroy(identity.gameObject);
            }
            conn.players.Clear();
        }

        internal static void Unspawn(NetworkIdentity identity)
        {
            if (!s_Objects.TryGetValue(identity.netId.Value, out var known) || !ReferenceEquals(known, identity)) return;
            s_Objects.Remove(identity.netId.Value);
            identity.m_Owner?.players.Remove(identity);
            var message = Msg.Start(Msg.Destroy);
            message.Write(identity.netId);
            foreach (var conn in Remote()) conn.Send(message.ToArray(), 0);
        }

        internal static NetworkIdentity Find(NetworkInstanceId netId) => s_Objects.TryGetValue(netId.Value, out var identity) ? identity : null;

        internal static void SendToReady(byte[] message, int channelId, bool includeLocal)
        {
            foreach (var conn in s_Connections.ToList())
                if (conn != null && conn.isReady && (includeLocal || !(conn is ULocalConnectionToClient))) conn.Send(message, channelId);
        }

        /// <summary>
        /// Every ready remote connection receives spawns, destroys and updates here; the real
        /// server sends them only to the connections in each object's observer list.
        /// </summary>
        private static IEnumerable<NetworkConnection> Remote() => s_Connections.Where(c => c != null && c.isReady && !(c is ULocalConnectionToClient)).ToList();

        private static void SetConnection(NetworkConnection conn)
        {
            while (s_Connections.Count <= conn.connectionId) s_Connections.Add(null);
            s_Connections[conn.connectionId] = conn;
        }

        private static void SendSpawn(NetworkIdentity identity, NetworkConnection conn)
        {
            var message = Msg.Start(Msg.Spawn);
            message.Write(identity.netId);
            message.Write(identity.m_AssetId);
            message.Write(identity.transform.position);
            message.Write(identity.transform.rotation);
            message.Write(identity.m_Owner == conn);
            message.Write(identity.m_IsPlayer && identity.m_Owner == conn);
            foreach (var b in identity.Behaviours) b.OnSerialize(message, true);
            conn.Send(message.ToArray(), 0);
        }

        internal static void Update()
        {
            if (!active) return;
            Accept();
            foreach (var conn in s_Connections.ToList())
            {
                if (conn == null) continue;
                conn.Poll();
                while (active && conn.Inbox.Count > 0) NetworkLoop.Handle((reader, type) => Handle(conn, reader, type), conn.Inbox.Dequeue());
            }
            // Changed SyncVars go out on every Update call here, while the real server waits out
            // each behaviour's network send interval, 0.1 seconds by default.
            if (active) SendDirtyVars();
        }

        private static void Accept()
        {
            while (s_Listener.Poll(0, SelectMode.SelectRead))
            {
                var socket = s_Listener.Accept();
                var conn = new SocketConnection(socket, ((IPEndPoint)socket.RemoteEndPoint).Address.ToString(), null);
                if (s_Connections.Count(c => c is SocketConnection) >= s_Manager.maxConnections)
                {
                    Debug.LogWarning($"Connection from {conn.address} refused: maxConnections ({s_Manager.maxConnections}) reached.");
                    conn.Close();
                    continue;
                }
                var id = 1;
                while (id < s_Connections.Count && s_Connections[id] != null) id++;
                conn.connectionId = id;
                SetConnection(conn);
                conn.Inbox.Enqueue(Msg.Start(Msg.Connect).ToArray());
            }
        }

        private static void Handle(NetworkConnection conn, NetworkReader reader, short type)
        {
            switch (type)
            {
                case Msg.Connect:
                    s_Manager.OnServerConnect(conn);
                    break;
                case Msg.Disconnect:
                    s_Connections[conn.connectionId] = null;
                    conn.isReady = false;
                    var error = reader.ReadInt32();
                    if (error != 0) s_Manager.OnServerError(conn, error);
                    s_Manager.OnServerDisconnect(conn);
                    break;
                case Msg.Ready:
                    conn.isReady = true;
                    if (!(conn is ULocalConnectionToClient))
                        foreach (var identity in s_Objects.Values.OrderBy(o => o.netId.Value).ToList()) SendSpawn(identity, conn);
                    break;
                case Msg.AddPlayer:
                    s_Manager.OnServerAddPlayer(conn, (short)reader.ReadPackedUInt32());
                    break;
                case Msg.Command:
                    var hash = (int)reader.ReadPackedUInt32();
                    var target = Find(reader.ReadNetworkId());
                    if (target == null || target.m_Owner != conn)
                    {
                        Debug.LogWarning($"Command {hash} from connection {conn.connectionId} dropped: no object with that net id, or the connection has no authority over it.");
                        break;
                    }
                    NetworkBehaviour.Invoke(target, hash, true, reader);
                    break;
                default:
                    Debug.LogError($"Unknown message type {type} from connection {conn.connectionId}");
                    break;
            }
        }

        /// <summary>Each changed object goes out as its net id and every behaviour's OnSerialize(writer, false).</summary>
        private static void SendDirtyVars()
        {
            foreach (var identity in s_Objects.Values.ToList())
            {
                if (!identity) continue;
                var behaviours = identity.Behaviours;
                if (behaviours.All(b => b.DirtyBits == 0)) continue;
                var message = Msg.Start(Msg.UpdateVars);
                message.Write(identity.netId);
                foreach (var b in behaviours) b.OnSerialize(message, false);
                foreach (var b in behaviours) b.ClearAllDirtyBits();
                foreach (var conn in Remote()) conn.Send(message.ToArray(), 0);
            }
        }
    }
}
