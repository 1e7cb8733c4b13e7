// Stand-in for UNet's NetworkDiscovery: a real UDP broadcast on this machine's loopback network, so
// several processes here can listen on broadcastPort at once; fromAddress is the sender's address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike UNet's component, this stub has no showGUI buttons and no broadcastsReceived table,
    /// so received broadcasts reach only OnReceivedBroadcast.
    /// </summary>
    public class NetworkDiscovery : MonoBehaviour
    {
        private const int MaxDataLength = 1024;
        private static readonly List<NetworkDiscovery> s_Running = new List<NetworkDiscovery>();
        private static readonly IPAddress BroadcastAddress = LoopbackBroadcast();

        [SerializeField] private int m_BroadcastPort = 47777;
        [SerializeField] private int m_BroadcastKey = 2222;
        [SerializeField] private int m_BroadcastInterval = 1000;
        [SerializeField] private string m_BroadcastData = "HELLO";
        [NonSerialized] private Socket m_Socket;
        [NonSerialized] private bool m_Initialized;
        [NonSerialized] private float m_NextSend;

        public int broadcastPort { get => m_BroadcastPort; set => m_BroadcastPort = value; }
        public int broadcastKey { get => m_BroadcastKey; set => m_BroadcastKey = value; }
        /// <summary>Milliseconds between a server's broadcasts.</summary>
        public int broadcastInterval { get => m_BroadcastInterval; set => m_BroadcastInterval = value; }
        public string broadcastData { get => m_BroadcastData; set => m_BroadcastData = value; }
        public bool running => m_Socket != null;
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }

        /// <summary>The broadcast address of the loopback network, so broadcasts never leave this machine.</summary>
        private static IPAddress LoopbackBroadcast()
        {
            var bytes = IPAddress.Loopback.GetAddressBytes();
            bytes[1] = bytes[2] = bytes[3] = 255;
            return new IPAddress(bytes);
        }

        public bool Initialize()
        {
            if (broadcastData.Length >= MaxDataLength)
            {
                Debug.LogError($"NetworkDiscovery Initialize - data too large. max is {MaxDataLength}");
                return false;
            }
            if (!NetworkTransport.IsStarted) NetworkTransport.Init();
            m_Initialized = true;
            return true;
        }

        public bool StartAsClient()
        {
            if (!Open(true)) return false;
            isClient = true;
            return true;
        }

        /// <summary>Broadcasts broadcastData as it is at each send, starting on the next frame.</summary>
        public bool StartAsServer()
        {
            if (!Open(false)) return false;
            isServer = true;
            m_NextSend = Time.realtimeSinceStartup;
            return true;
        }

        public void StopBroadcast()
        {
            m_Socket?.Close();
            m_Socket = null;
            isServer = isClient = false;
            s_Running.Remove(this);
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }

        private bool Open(bool listen)
        {
            if (running)
            {
                Debug.LogError("NetworkDiscovery is already started");
                return false;
            }
            if (!m_Initialized)
            {
                Debug.LogError("NetworkDiscovery is not initialized");
                return false;
            }
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                if (listen)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    socket.Bind(new IPEndPoint(BroadcastAddress, broadcastPort));
                }
                else socket.EnableBroadcast = true;
            }
            catch (SocketException e)
            {
                Debug.LogError($"NetworkDiscovery could not use port {broadcastPort}: {e.SocketErrorCode}");
                socket.Close();
                return false;
            }
            m_Socket = socket;
            s_Running.Add(this);
            NetworkLoop.Hook();
            return true;
        }

        /// <summary>A destroyed component's socket is closed; the others send or receive.</summary>
        internal static void UpdateAll()
        {
            foreach (var discovery in s_Running.ToList())
            {
                if (!discovery) discovery.StopBroadcast();
                else discovery.Poll();
            }
        }

        private void Poll()
        {
            if (isServer && Time.realtimeSinceStartup >= m_NextSend)
            {
                m_NextSend = Time.realtimeSinceStartup + broadcastInterval / 1000f;
                var packet = new NetworkWriter();
                packet.Write(broadcastKey);
                packet.Write(broadcastData);
                m_Socket.SendTo(packet.ToArray(), new IPEndPoint(BroadcastAddress, broadcastPort));
            }
            var buffer = new byte[4 * MaxDataLength];
            while (isClient && m_Socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                var length = m_Socket.ReceiveFrom(buffer, ref from);
                string data;
                try
                {
                    var reader = new NetworkReader(buffer.AsSpan(0, length).ToArray());
                    // Packets are filtered by key alone here. UNet's broadcast credentials also
                    // carry broadcastVersion and broadcastSubVersion, which this stub neither
                    // sends nor checks.
                    if (reader.ReadInt32() != broadcastKey) continue;
                    data = reader.ReadString();
                }
                catch (System.IO.EndOfStreamException) { continue; }
                try { OnReceivedBroadcast(((IPEndPoint)from).Address.ToString(), data); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
