// Stand-in for UNet's NetworkManager: starts the server (a TCP listener on this machine at
// networkPort) with the host's local client, or a client connecting to networkAddress:networkPort
// (or a match's address); spawns the player prefab per connection; passes connection events to
// its virtual callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        [SerializeField] private string m_NetworkAddress = "localhost";
        [SerializeField] private int m_NetworkPort = 7777;
        [SerializeField] private int m_MaxConnections = 4;
        [SerializeField] private GameObject m_PlayerPrefab;
        [SerializeField] private List<GameObject> m_SpawnPrefabs = new List<GameObject>();

        public static NetworkManager singleton;

        [NonSerialized] public NetworkClient client;
        [NonSerialized] public bool isNetworkActive;
        [NonSerialized] public NetworkMatch matchMaker;
        [NonSerialized] public MatchInfo matchInfo;

        public string networkAddress { get => m_NetworkAddress; set => m_NetworkAddress = value; }
        public int networkPort { get => m_NetworkPort; set => m_NetworkPort = value; }
        public int maxConnections { get => m_MaxConnections; set => m_MaxConnections = value; }
        public GameObject playerPrefab { get => m_PlayerPrefab; set => m_PlayerPrefab = value; }
        public List<GameObject> spawnPrefabs => m_SpawnPrefabs;
        public int numPlayers => NetworkServer.connections.Where(c => c != null).Sum(c => c.players.Count(p => p));

        // Unity sets the singleton in Awake; here OnEnable does it, which a subclass's own Awake does not hide.
        private void OnEnable() => singleton = this;

        /// <summary>
        /// This stub has no OnStartHost, OnStartServer or OnStartClient callbacks, which UNet calls
        /// while starting a host or client.
        /// </summary>
        public NetworkClient StartHost()
        {
            NetworkLoop.Sweep();
            RegisterPrefabs();
            if (!NetworkServer.Listen(this, networkPort)) return null;
            isNetworkActive = true;
            return client = NetworkClient.ConnectLocal(this);
        }

        public NetworkClient StartHost(MatchInfo info)
        {
            matchInfo = info;
            return StartHost();
        }

        public NetworkClient StartClient() => StartClient(null);

        public NetworkClient StartClient(MatchInfo info)
        {
            NetworkLoop.Sweep();
            if (info != null) matchInfo = info;
            var address = info != null ? info.address : networkAddress;
            if (string.IsNullOrEmpty(address))
            {
                Debug.LogError("Must set the Network Address field in the manager");
                return null;
            }
            RegisterPrefabs();
            isNetworkActive = true;
            return client = NetworkClient.Connect(this, address, info?.port ?? networkPort);
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        /// <summary>Also removes the match this host created from the matchmaker.</summary>
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            if (matchMaker != null && matchInfo != null) matchMaker.Remove(matchInfo.networkId);
            NetworkServer.Shutdown();
            StopMatchMaker();
            isNetworkActive = false;
        }

        public void StopClient()
        {
            isNetworkActive = false;
            client?.Shutdown();
            client = null;
            StopMatchMaker();
        }

        public void StartMatchMaker()
        {
            if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null) Destroy(matchMaker);
            matchMaker = null;
            matchInfo = null;
        }

        /// <summary>The player prefab and the spawn prefabs get their names as asset ids, which spawn messages carry.</summary>
        private void RegisterPrefabs()
        {
            foreach (var prefab in spawnPrefabs.Prepend(playerPrefab).Where(p => p != null))
            {
                var identity = prefab.GetComponent<NetworkIdentity>();
                if (identity == null)
                {
                    Debug.LogError($"Prefab '{prefab.name}' cannot be spawned: it has no NetworkIdentity.");
                    continue;
                }
                // UNet's asset id is a hash of the prefab asset's GUID. Here two prefabs with the
                // same name share one id, and the later one replaces the earlier in the registry.
                identity.m_AssetId = prefab.name;
                ClientScene.s_Prefabs[prefab.name] = prefab;
            }
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayersForConnection(conn);
        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // UNet places the player at a start position from GetStartPosition when one exists;
            // this stub always uses the origin.
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab, Vector3.zero, Quaternion.identity));
        }

        /// <summary>
        /// UNet does this only when the client has not loaded a scene, and adds a player only if
        /// autoCreatePlayer is set. This stub always does both.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            ClientScene.AddPlayer(0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
    }
}
