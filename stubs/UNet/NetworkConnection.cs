// Stand-in for UNet's connections: a TCP socket to the peer on this machine (frames of a 4-byte
// length, a channel byte and the message), or the host's in-process pair to its own local client.
// Sockets are polled on the frame loop, so game code runs only on the main thread.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        /// <summary>Channels 0 and 1; both reliable and in order, the channel only labels a message.</summary>
        internal const int ChannelCount = 2;

        public int connectionId;
        public bool isReady;
        public string address;

        internal readonly List<NetworkIdentity> players = new List<NetworkIdentity>();
        /// <summary>Messages received on this end, handled on the next poll.</summary>
        internal readonly Queue<byte[]> Inbox = new Queue<byte[]>();

        internal NetworkConnection() { }

        internal void Send(byte[] message, int channelId)
        {
            if (channelId < 0 || channelId >= ChannelCount)
            {
                Debug.LogError($"Channel {channelId} is out of range: the manager has {ChannelCount} channels.");
                return;
            }
            SendBytes(message, channelId);
        }

        internal virtual void SendBytes(byte[] message, int channelId) { }
        internal virtual void Poll() { }
        internal virtual void Close() { }

        public override string ToString() => $"connectionId: {connectionId} address: {address} isReady: {isReady}";
    }

    /// <summary>The server's end of the host's connection to its own local client.</summary>
    public class ULocalConnectionToClient : NetworkConnection
    {
        internal ULocalConnectionToServer Peer;

        internal ULocalConnectionToClient() { address = "localClient"; }

        internal override void SendBytes(byte[] message, int channelId) => Peer.Inbox.Enqueue(message);
    }

    /// <summary>The host's local client's end of its connection to the server in the same process.</summary>
    public class ULocalConnectionToServer : NetworkConnection
    {
        internal ULocalConnectionToClient Peer;

        internal ULocalConnectionToServer() { address = "localServer"; }

        internal override void SendBytes(byte[] message, int channelId) => Peer.Inbox.Enqueue(message);
    }

    internal sealed class SocketConnection : NetworkConnection
    {
        private readonly Socket m_Socket;
        private Task m_Connecting;
        private byte[] m_Buffer = new byte[8192];
        private int m_Count;
        private bool m_Closed;

        internal SocketConnection(Socket socket, string address, Task connecting)
        {
            m_Socket = socket;
            m_Socket.NoDelay = true;
            this.address = address;
            m_Connecting = connecting;
        }

        /// <summary>Starts connecting; the outcome arrives as a connect or disconnect event on a later poll.</summary>
        internal static SocketConnection Connect(string host, int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Task connecting;
            try { connecting = socket.ConnectAsync(host, port); }
            catch (Exception e) { connecting = Task.FromException(e); }
            return new SocketConnection(socket, host, connecting);
        }

        internal override void SendBytes(byte[] message, int channelId)
        {
            if (m_Closed || m_Connecting != null) return;
            var frame = new byte[message.Length + 5];
            BinaryPrimitives.WriteInt32LittleEndian(frame, message.Length + 1);
            frame[4] = (byte)channelId;
            message.CopyTo(frame, 5);
            try { m_Socket.Send(frame); }
            catch (SocketException e) { Lost((int)e.SocketErrorCode); }
        }

        internal override void Poll()
        {
            if (m_Connecting != null)
            {
                // A connect on this machine is answered at once: waiting for it ends it on the next
                // frame, however busy the machine is.
                ((IAsyncResult)m_Connecting).AsyncWaitHandle.WaitOne(1000);
                if (!m_Connecting.IsCompleted) return;
                var failed = m_Connecting.Exception != null || m_Connecting.IsCanceled;
                m_Connecting = null;
                // A refused connection reads as a disconnect, as a connection attempt that timed out.
                if (failed) Lost(0);
                else Inbox.Enqueue(Msg.Start(Msg.Connect).ToArray());
            }
            if (m_Closed) return;
            int? lost = null;
            try
            {
                while (lost == null && m_Socket.Poll(0, SelectMode.SelectRead))
                {
                    if (m_Count == m_Buffer.Length) Array.Resize(ref m_Buffer, m_Buffer.Length * 2);
                    var read = m_Socket.Receive(m_Buffer, m_Count, m_Buffer.Length - m_Count, SocketFlags.None);
                    if (read == 0) lost = 0;
                    m_Count += read;
                }
            }
            catch (SocketException e) { lost = (int)e.SocketErrorCode; }
            var offset = 0;
            while (m_Count - offset >= 4)
            {
                var length = BinaryPrimitives.ReadInt32LittleEndian(m_Buffer.AsSpan(offset));
                if (m_Count - offset - 4 < length) break;
                Inbox.Enqueue(m_Buffer.AsSpan(offset + 5, length - 1).ToArray());
                offset += 4 + length;
            }
            Array.Copy(m_Buffer, offset, m_Buffer, 0, m_Count - offset);
            m_Count -= offset;
            if (lost != null) Lost(lost.Value);
        }

        /// <summary>The peer went away: the socket closes and a disconnect event (with the socket error, 0 if none) follows.</summary>
        private void Lost(int error)
        {
            if (m_Closed) return;
            Close();
            var message = Msg.Start(Msg.Disconnect);
            message.Write(error);
            Inbox.Enqueue(message.ToArray());
        }

        internal override void Close()
        {
            m_Closed = true;
            m_Socket.Close();
        }
    }

    /// <summary>Message types; every message starts with a short 0 and its type, as the woven senders write them.</summary>
    internal static class Msg
    {
        internal const short Destroy = 1, Rpc = 2, Spawn = 3, Command = 5, UpdateVars = 8, Connect = 32, Disconnect = 33, Ready = 35, AddPlayer = 37;

        internal static NetworkWriter Start(short type)
        {
            var writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write(type);
            return writer;
        }
    }

    /// <summary>Runs networking at the start of every frame: stale sessions, server, client, discovery.</summary>
    internal static class NetworkLoop
    {
        private static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            World.FrameStarted += Update;
        }

        /// <summary>Closes what a destroyed manager left running (e.g. after the host emptied the world).</summary>
        internal static void Sweep()
        {
            if (NetworkServer.active && !NetworkServer.s_Manager) NetworkServer.Shutdown();
            if (NetworkClient.s_Current != null && !NetworkClient.s_Current.m_Manager) NetworkClient.s_Current.Shutdown();
        }

        private static void Update()
        {
            Sweep();
            foreach (var step in new Action[] { NetworkServer.Update, () => NetworkClient.s_Current?.Update(), NetworkDiscovery.UpdateAll })
            {
                try { step(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Handle(Action<NetworkReader, short> handler, byte[] message)
        {
            try
            {
                var reader = new NetworkReader(message);
                reader.ReadInt16();
                handler(reader, reader.ReadInt16());
            }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
