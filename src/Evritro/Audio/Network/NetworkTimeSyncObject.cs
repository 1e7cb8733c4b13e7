/*
 * Keeps a client's clock aligned with the server's clock using a UNet time-sync handshake on one
 * networked object. When the client gains authority it asks the server for a first offset, and the
 * server replies with its current time. After that, each server call to Sync starts a round trip:
 * server, then client, then server, then client. The round trip produces a latency sample, the
 * samples are averaged, and the refined offset is written into
 * NetworkTimeManager.ServerTimeOffset. Round-trip state lives in instance fields, so one Sync has
 * to finish before the next starts. The static constructor must register the handler ids before
 * any message arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Evritro.Networking;

namespace Evritro.Audio.Network
{
    public class NetworkTimeSyncObject : NetworkBehaviour
    {
        /// <summary>
        /// Number of latency samples above which CalculateAverageLatency filters outliers and trims
        /// the list back down.
        /// </summary>
        [SerializeField]
        private int _maxSampleLength;
        /// <summary>
        /// Connection that every server-to-client target RPC is sent on; OnStartClient sets it on a
        /// client that is not also the server.
        /// </summary>
        public NetworkConnection Connection;
        /// <summary>
        /// Half-round-trip latency samples that CmdReceiveTimeStamp gathers on the server.
        /// </summary>
        private readonly List<double> _latencies = new List<double>();

        /// <summary>
        /// Set on the server by CmdRequestInitTime and copied to clients through
        /// OnSerialize/OnDeserialize with dirty bit 1.
        /// </summary>
        [SyncVar]
        private bool _readyForSyncing;
        /// <summary>
        /// Server clock reading taken when Sync sends a probe; a second Sync before the reply
        /// arrives replaces the value that reply is measured against.
        /// </summary>
        private double _serverSendTime;
        private double _serverReceiveTime;
        private double _clientReceiveTime;

        public bool ReadyForSyncing
        {
            get { return _readyForSyncing; }
        }

        private void Start()
        {
            // Registers this object as the network manager's time-sync target, so the most
            // recently started instance wins.
            EvritroNetworkManager.Instance.TimeSync = this;
        }

        public override void OnStartClient()
        {
            // A host skips this, so its Connection stays whatever was assigned elsewhere.
            if (isServer) return;
            Connection = NetworkManager.singleton.client.connection;
        }

        public override void OnStartAuthority()
        {
            base.OnStartAuthority();
            // Authority is required to send commands, so the first offset request waits until this
            // callback.
            CallCmdRequestInitTime();
        }

        [Command]
        private void CmdRequestInitTime()
        {
            // Goes through the sync-var setter rather than the field so the dirty bit is raised
            // and clients receive the change.
            Network_readyForSyncing = true;
            CallTargetRPCSetInitialOffset(Connection, NetworkTimeManager.CurrentTime);
        }

        [TargetRpc(channel = 1)]
        private void TargetRPCSetInitialOffset(NetworkConnection connection, double initTime)
        {
            // Gives a first, rough offset that ignores transit time; for example initTime 100.0
            // with a local time of 40.0 gives an offset of 60.0.
            var offset = initTime - NetworkTimeManager.CurrentTime;
            NetworkTimeManager.ServerTimeOffset = offset;
        }

        public void Sync()
        {
            // The send time stays on the server and is compared later with the time
            // CmdReceiveTimeStamp arrives.
            _serverSendTime = NetworkTimeManager.CurrentTime;
            CallTargetRpcReceiveTimeStamp(Connection);
        }

        [TargetRpc(channel = 1)]
        private void TargetRpcReceiveTimeStamp(NetworkConnection connection)
        {
            // The client stamps its own clock on arrival and echoes the stamp back, so the server
            // holds both clocks for a single instant.
            var clientReceiveTime = NetworkTimeManager.CurrentTime;
            CallCmdReceiveTimeStamp(clientReceiveTime);
        }

        [Command(channel = 1)]
        private void CmdReceiveTimeStamp(double clientReceiveTime)
        {
            _serverReceiveTime = NetworkTimeManager.CurrentTime;
            _clientReceiveTime = clientReceiveTime;
            // Assumes the two trip directions take equal time: sent at 10.0 and echoed back at
            // 10.2 gives 0.1.
            var latency = (_serverReceiveTime - _serverSendTime) / 2d;
            _latencies.Add(latency);
            CalculateClientOffset();
        }

        private void CalculateClientOffset()
        {
            var latency = CalculateAverageLatency();
            // The server time when the client received the probe is about serverSendTime plus
            // latency, so the offset is server time minus client time; send 10.0, latency 0.1 and
            // client receipt 4.1 give 10.0 - (4.1 - 0.1) = 6.0.
            var offset = _serverSendTime - (_clientReceiveTime - latency);
            CallTargetRpcReceiveOffset(Connection, offset);
        }

        [TargetRpc(channel = 1)]
        private void TargetRpcReceiveOffset(NetworkConnection connection, double offset)
        {
            NetworkTimeManager.ServerTimeOffset = offset;
        }

        /// <summary>
        /// Returns the mean latency after discarding outliers once there are more than
        /// _maxSampleLength samples; the filter measures spread around the median rather than the
        /// mean.
        /// </summary>
        private double CalculateAverageLatency()
        {
            if (_latencies.Count > _maxSampleLength)
            {
                // Sorting puts the median at the middle index and lets the later trim drop the
                // largest remaining samples.
                _latencies.Sort();
                var medianIndex = _latencies.Count / 2;
                var median = _latencies[medianIndex];
                var standardDeviation = 0d;
                foreach (var sample in _latencies)
                {
                    // Squares each sample's distance from the median, not the mean, so one large
                    // spike inflates the spread less.
                    standardDeviation += (sample - median)*(sample - median);
                }
                standardDeviation /= _latencies.Count;
                standardDeviation = System.Math.Sqrt(standardDeviation);
                // Samples outside [median - sd, median + sd] are dropped.
                var lowerBound = median - standardDeviation;
                // With samples 0.1, 0.1, 0.1, 0.5 and a limit of 3, the median is 0.1, the spread
                // is sqrt(0.16 / 4) = 0.2, the bounds are -0.1 and 0.3, and only 0.5 is dropped.
                var upperBound = median + standardDeviation;
                var i = _latencies.Count;
                // Walks backwards so RemoveAt does not shift the entries still to be checked.
                while (--i > -1)
                {
                    var sample = _latencies[i];
                    if (sample < lowerBound || sample > upperBound)
                    {
                        _latencies.RemoveAt(i);
                    }
                }
            }
            var latency = 0d;
            foreach (var sample in _latencies)
            {
                latency += sample;
            }
            latency /= _latencies.Count;
            // Trims from the end; this removes the largest samples only when the list was sorted
            // above in this call.
            while (_latencies.Count > _maxSampleLength)
            {
                _latencies.RemoveAt(_latencies.Count - 1);
            }
            return latency;
        }
        
        private void UNetVersion()
        {
        }

        /// <summary>
        /// Setter used by the server: SetSyncVar stores the value and marks dirty bit 1 for the
        /// next OnSerialize.
        /// </summary>
        public bool Network_readyForSyncing
        {
            get
            {
                return _readyForSyncing;
            }
            set
            {
                SetSyncVar(value, ref _readyForSyncing, 1u);
            }
        }

        /// <summary>
        /// Server-side handler for CmdRequestInitTime, looked up by the id that the static
        /// constructor registers.
        /// </summary>
        protected static void InvokeCmdCmdRequestInitTime(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdRequestInitTime called on client.");
                return;
            }
            ((NetworkTimeSyncObject)obj).CmdRequestInitTime();
        }

        protected static void InvokeCmdCmdReceiveTimeStamp(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdReceiveTimeStamp called on client.");
                return;
            }
            ((NetworkTimeSyncObject)obj).CmdReceiveTimeStamp(reader.ReadDouble());
        }

        public void CallCmdRequestInitTime()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdRequestInitTime called on server.");
                return;
            }
            // On a host the command runs directly rather than being serialized.
            if (isServer)
            {
                CmdRequestInitTime();
                return;
            }
            var networkWriter = new NetworkWriter();
            // Header layout shared by every sender below: two shorts (commands write 5, target
            // RPCs write 2), the packed handler id, then the net id, followed by any arguments.
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdRequestInitTime);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // Sent on channel 0, while the timestamp traffic uses channel 1.
            SendCommandInternal(networkWriter, 0, "CmdRequestInitTime");
        }

        public void CallCmdReceiveTimeStamp(double clientReceiveTime)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdReceiveTimeStamp called on server.");
                return;
            }
            if (isServer)
            {
                CmdReceiveTimeStamp(clientReceiveTime);
                return;
            }

            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdReceiveTimeStamp);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(clientReceiveTime);
            SendCommandInternal(networkWriter, 1, "CmdReceiveTimeStamp");
        }

        protected static void InvokeRpcTargetRPCSetInitialOffset(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetRPCSetInitialOffset called on server.");
                return;
            }
            ((NetworkTimeSyncObject)obj).TargetRPCSetInitialOffset(ClientScene.readyConnection, reader.ReadDouble());
        }

        protected static void InvokeRpcTargetRpcReceiveTimeStamp(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetRpcReceiveTimeStamp called on server.");
                return;
            }
            ((NetworkTimeSyncObject)obj).TargetRpcReceiveTimeStamp(ClientScene.readyConnection);
        }

        protected static void InvokeRpcTargetRpcReceiveOffset(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetRpcReceiveOffset called on server.");
                return;
            }
            ((NetworkTimeSyncObject)obj).TargetRpcReceiveOffset(ClientScene.readyConnection, reader.ReadDouble());
        }

        public void CallTargetRPCSetInitialOffset(NetworkConnection connection, double initTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetRPCSetInitialOffset called on client.");
                return;
            }
            // Target RPCs go only to connections that lead to a client.
            if (connection is ULocalConnectionToServer)
            {
                Debug.LogError("TargetRPC Function TargetRPCSetInitialOffset called on connection to server");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetRPCSetInitialOffset);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(initTime);
            SendTargetRPCInternal(connection, networkWriter, 1, "TargetRPCSetInitialOffset");
        }

        public void CallTargetRpcReceiveTimeStamp(NetworkConnection connection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetRpcReceiveTimeStamp called on client.");
                return;
            }
            if (connection is ULocalConnectionToServer)
            {
                Debug.LogError("TargetRPC Function TargetRpcReceiveTimeStamp called on connection to server");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetRpcReceiveTimeStamp);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendTargetRPCInternal(connection, networkWriter, 1, "TargetRpcReceiveTimeStamp");
        }

        public void CallTargetRpcReceiveOffset(NetworkConnection connection, double offset)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetRpcReceiveOffset called on client.");
                return;
            }
            if (connection is ULocalConnectionToServer)
            {
                Debug.LogError("TargetRPC Function TargetRpcReceiveOffset called on connection to server");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetRpcReceiveOffset);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(offset);
            SendTargetRPCInternal(connection, networkWriter, 1, "TargetRpcReceiveOffset");
        }

        /// <summary>
        /// Maps each command and target-RPC id to its static Invoke handler; an id here must match
        /// the one the matching Call method writes.
        /// </summary>
        static NetworkTimeSyncObject()
        {
            kCmdCmdRequestInitTime = 2036669591;
            RegisterCommandDelegate(typeof(NetworkTimeSyncObject), kCmdCmdRequestInitTime, InvokeCmdCmdRequestInitTime);
            kCmdCmdReceiveTimeStamp = 261485000;
            RegisterCommandDelegate(typeof(NetworkTimeSyncObject), kCmdCmdReceiveTimeStamp, InvokeCmdCmdReceiveTimeStamp);
            kTargetRpcTargetRPCSetInitialOffset = -1599370786;
            RegisterRpcDelegate(typeof(NetworkTimeSyncObject), kTargetRpcTargetRPCSetInitialOffset, InvokeRpcTargetRPCSetInitialOffset);
            kTargetRpcTargetRpcReceiveTimeStamp = 81443708;
            RegisterRpcDelegate(typeof(NetworkTimeSyncObject), kTargetRpcTargetRpcReceiveTimeStamp, InvokeRpcTargetRpcReceiveTimeStamp);
            kTargetRpcTargetRpcReceiveOffset = -1380491315;
            RegisterRpcDelegate(typeof(NetworkTimeSyncObject), kTargetRpcTargetRpcReceiveOffset, InvokeRpcTargetRpcReceiveOffset);
            NetworkCRC.RegisterBehaviour("NetworkTimeSyncObject", 0);
        }
        private static int kCmdCmdRequestInitTime;
        private static int kTargetRpcTargetRPCSetInitialOffset;
        private static int kTargetRpcTargetRpcReceiveTimeStamp;
        private static int kCmdCmdReceiveTimeStamp;
        private static int kTargetRpcTargetRpcReceiveOffset;
        /// <summary>
        /// Full state writes only the bool; delta state writes the dirty-bit mask first and then
        /// the bool when bit 1 is set. It returns false when nothing was dirty, though the mask is
        /// still written.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_readyForSyncing);
                return true;
            }
            bool result = false;
            if ((syncVarDirtyBits & 1u) != 0u)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_readyForSyncing);
            }
            if (!result)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            return result;
        }

        /// <summary>
        /// Mirrors OnSerialize: the initial state reads the bool alone, and later updates read the
        /// mask and then the bool only if bit 1 is set.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                _readyForSyncing = reader.ReadBoolean();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _readyForSyncing = reader.ReadBoolean();
            }
        }
    }
}
