/*
 * Passes session state and group events between the server and every client through one networked
 * object. Server methods broadcast RPCs, forwarding only the first cave entry, mask gaze and
 * universe transition call; each CallRpc method writes a message that the matching static
 * InvokeRpc method unpacks on clients, where the Rpc method raises a game event, unlocks a glyph
 * or drives the music manager. Four synced fields travel through Network_ setters that mark dirty
 * bits and through OnSerialize and OnDeserialize, which must agree on order. A new anchor id
 * restarts a coroutine that resolves the cloud anchor.
 */
#region

using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using Evritro.AR;
using Evritro.Audio;
using Evritro.Audio.Network;
using Evritro.GameElements.Glyphs;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Networking;

#endregion

namespace Evritro.Networking
{
    public class HostCommunication : NetworkBehaviour
    {
        /// <summary>
        /// Game events raised on each client when the matching RPC arrives; each must be assigned,
        /// since the Rpc methods call Raise on them with no null check.
        /// </summary>
        [Header("Events to Raise")]
        [SerializeField]
        private GameEvent _allPlayersSynced;

        [SerializeField]
        private GameEventInt _firstClientEnteredCave;

        [SerializeField]
        private GameEvent _maskGazeCompleted;

        [SerializeField]
        private GameEvent _requestTransitionToUniverse1;


        /// <summary>
        /// Supplies the AR manager used to resolve the cloud anchor, and the cave portal and
        /// environment that BackToCaveIfOutside switches.
        /// </summary>
        [Space]
        [SerializeField]
        private ARSceneSetup _arSceneSetup;

        /// <summary>
        /// Looked up by name when an unlock RPC arrives, so every peer needs the same set of names,
        /// since only the name travels in the message.
        /// </summary>
        [Space]
        [Header("Glyph Bindings")]
        [SerializeField]
        private GlyphSetup[] _glyphs;

        /// <summary>
        /// The four synced fields take dirty bits 1, 2, 4 and 8 in declaration order; change them
        /// through the Network_ setters so the change is marked and sent.
        /// </summary>
        [SyncVar]
        private int _playerCount;

        [SyncVar]
        private int _bumpedPlayerCount;

        /// <summary>
        /// Reads the field directly but writes through Network_playerCount, so a set marks dirty
        /// bit 1 and the new count is sent to clients.
        /// </summary>
        public int PlayersCount
        {
            get { return this._playerCount; }
            set { Network_playerCount = value; }
        }
        /// <summary>
        /// No setter here; the server raises this count in ServerReceivedClientBumped.
        /// </summary>
        public int BumpedPlayersCount
        {
            get { return _bumpedPlayerCount; }
        }


        [SyncVar]
        private SyncPose _dummyCloudAnchorPose;

        public bool IsDummyCloudAnchorPoseSynced
        {
            get { return _dummyCloudAnchorPose.Synced; }
        }
        /// <summary>
        /// Builds a new Pose from the synced position and rotation on every read and does not look
        /// at Synced, so callers should test IsDummyCloudAnchorPoseSynced first.
        /// </summary>
        public Pose DummyCloudAnchorPose
        {
            get
            {
                return new Pose(_dummyCloudAnchorPose.Position, _dummyCloudAnchorPose.Rotation);
            }
        }

        /// <summary>
        /// Registers this object as the network manager's LocalHost when it starts;
        /// EvritroNetworkManager.Instance must already exist by then or the assignment throws.
        /// </summary>
        private void Start()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] Host instantiated: {1} {2}", GetType().Name, name, PlayerInfo()));
            }

            EvritroNetworkManager.Instance.LocalHost = this;
        }
        /// <summary>
        /// Replaces the whole pose through the property with Synced set to true, marking dirty bit
        /// 4 so clients get position, rotation and flag together.
        /// </summary>
        public void SetDummyCloudAnchorPose(Pose pose)
        {
            Network_dummyCloudAnchorPose = new SyncPose()
            {
                Position = pose.position,
                Rotation = pose.rotation,
                Synced = true
            };
        }

        /// <summary>
        /// Incoming delta ids are handed to the hook rather than stored by the deserializer, and
        /// the hook then starts resolving the anchor.
        /// </summary>
        [SyncVar(hook = "AnchorIdChangeHook")]
        private string _networkedCloudAnchorId;

        /// <summary>
        /// Handle of the running resolve loop, kept so that a newer id can stop it.
        /// </summary>
        private Coroutine _anchorResolveRoutine;

        /// <summary>
        /// Stores the id and restarts the resolve loop, so at most one loop started here runs and
        /// it works on the latest id. On clients it runs from OnDeserialize; with a local client it
        /// also runs from the property setter on the server.
        /// </summary>
        private void AnchorIdChangeHook(string anchorId)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] Cloud Anchor set: {1} {2}", GetType().Name, anchorId, PlayerInfo()));
            }

            // Must assign here: OnDeserialize passes the value to this hook without setting the
            // field, and ResolveCloudAnchorRoutine reads the field.
            _networkedCloudAnchorId = anchorId;

            if (_anchorResolveRoutine != null)
            {
                StopCoroutine(_anchorResolveRoutine);
                _anchorResolveRoutine = null;
            }

            _anchorResolveRoutine = StartCoroutine(ResolveCloudAnchorRoutine());
        }

        /// <summary>
        /// Server-side count of cave entry notices, compared against 1 in
        /// ServerReceivedPlayerEnteredCave.
        /// </summary>
        private int _playersEnteredCaveCount;

        /// <summary>
        /// First polls every 0.25 s until the local player's area scan finishes, then asks the AR
        /// manager to resolve the id once a second until it reports a hosted anchor. Neither loop
        /// has a timeout or attempt limit.
        /// </summary>
        private IEnumerator ResolveCloudAnchorRoutine()
        {
            while (!EvritroNetworkManager.Instance.LocalPlayer.AreaScanFinished)
            {
                yield return new WaitForSeconds(0.25f);
            }
            while (!this._arSceneSetup.ArManager.GetHostedAnchor())
            {
                // A request is sent before each 1 s wait, so a resolve that takes longer than a
                // second receives several requests for the same id.
                this._arSceneSetup.ArManager.ResolveHostedAnchorFromId(this._networkedCloudAnchorId);
                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Sending the id relies on this setter; assigning the field directly would skip both the
        /// dirty bit and the local hook call.
        /// </summary>
        public void SetCloudAnchorId(string anchorId)
        {
            Network_networkedCloudAnchorId = anchorId;
        }

        /// <summary>
        /// Null until the first lookup, then filled once by GetGlyph.
        /// </summary>
        private Dictionary<string, GlyphSetup> _glyphTable;
        /// <summary>
        /// Builds the table on first use, keyed by each entry's name. A duplicate name makes Add
        /// throw while building, and a name missing from the table makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private GlyphSetup GetGlyph(string glyphName)
        {
            if (_glyphTable == null)
            {
                _glyphTable = new Dictionary<string, GlyphSetup>();
                foreach (var glyph in _glyphs)
                {
                    _glyphTable.Add(glyph.name, glyph);
                }
            }

            return _glyphTable[glyphName];
        }

        /// <summary>
        /// Returns early when the outer portal already reports dimensionSwitched; otherwise starts
        /// the cave glitch effect and then switches dimensions.
        /// </summary>
        private void BackToCaveIfOutside()
        {
            if (_arSceneSetup.CavePortal.OuterPortal.Portal.dimensionSwitched)
            {
                return;
            }
            this._arSceneSetup.CaveEnvironment.StartGlitch();
            this._arSceneSetup.CavePortal.OuterPortal.Portal.SwitchDimensions();
        }

        /// <summary>
        /// Sends the all-bumped RPC only when the bumped count equals the manager's current player
        /// count exactly. With numPlayers 3, bumps 1 and 2 do nothing, bump 3 sends it, and a
        /// fourth bump (count 4) sends nothing.
        /// </summary>
        public void AllBumpedCheck()
        {
            if (this._bumpedPlayerCount == EvritroNetworkManager.Instance.numPlayers)
            {
                CallRpcAllClientsBumped();
            }
        }

        /// <summary>
        /// Runs on every client, the host's local client included, and raises the all-synced event
        /// there.
        /// </summary>
        [ClientRpc]
        private void RpcAllClientsBumped()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] - {1} {2}", GetType().Name, "RpcAllClientsBumped", PlayerInfo()));    
            }
            this._allPlayersSynced.Raise(this);
        }

        [ClientRpc]
        private void RpcFirstPlayerEnteredCave(uint clientId)
        {
            // Never true on this object, which is no player's, so every peer raises the event, the
            // host too: it pulls in whoever is still outside, and the first to enter has left.
            if (isLocalPlayer)
            {
                return;
            }
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] Player entered cave: {1} {2}", GetType().Name, clientId, PlayerInfo()));
            }
            this._firstClientEnteredCave.Raise(this, (int) clientId);
        }

        /// <summary>
        /// Each call adds one through the property so clients receive the new count, then checks
        /// whether everyone has bumped; the message is only used in the log.
        /// </summary>
        [Server]
        public void ServerReceivedClientBumped(string message)
        {
            // The property assigns the field, so the log below and AllBumpedCheck already see the
            // incremented value.
            Network_bumpedPlayerCount = _bumpedPlayerCount + 1;

            if (NetworkLogging.Enabled)
            {
                Debug.Log(
                    string.Format(
                        "[{0}] Client Bumped {1}: {2}/{3} {4}", GetType().Name, message,
                        _bumpedPlayerCount, EvritroNetworkManager.Instance.numPlayers, PlayerInfo()));    
            }
            
            this.AllBumpedCheck();
        }

        /// <summary>
        /// Only the call that brings the count to 1 broadcasts; later entries are counted and
        /// dropped, and nothing in this class resets the count.
        /// </summary>
        [Server]
        public void ServerReceivedPlayerEnteredCave(uint clientId)
        {
            _playersEnteredCaveCount++;

            // Ignore every user that isn't the first to enter
            if (_playersEnteredCaveCount != 1)
            {
                return;
            }

            this.CallRpcFirstPlayerEnteredCave(clientId);
        }

        /// <summary>
        /// Runs on every client, looks up the glyph by the name the server received and calls
        /// OnRemoteUnlockGlyph on it.
        /// </summary>
        [ClientRpc]
        private void RpcPlayerUnlockedGlyph(string glyphSetupName)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2} {3}",
                    GetType().Name, "RpcPlayerUnlockedGlyph", glyphSetupName, PlayerInfo()));
            }
            this.GetGlyph(glyphSetupName).OnRemoteUnlockGlyph();
        }

        /// <summary>
        /// Unlike the cave, mask and transition notices, every unlock is forwarded with no counter,
        /// so repeated unlocks of one glyph reach clients each time.
        /// </summary>
        [Server]
        public void ServerReceivedPlayerUnlockedGlyph(string glyphSetupName)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2} {3}",
                    GetType().Name, "ServerReceivedPlayerUnlockedGlyph", glyphSetupName, PlayerInfo()));    
            }
            
            this.CallRpcPlayerUnlockedGlyph(glyphSetupName);
        }

        private int _maskUnlockRequests;
        /// <summary>
        /// Only the first completion since this object was created is forwarded; its log line is
        /// written whether or not NetworkLogging is enabled.
        /// </summary>
        [Server]
        public void ServerReceivedMaskGazeCompleted()
        {
            Debug.Log(string.Format("[{0}] {1}", GetType().Name, "ServerReceivedMaskGazeCompleted"));
            _maskUnlockRequests++;
            
            if (_maskUnlockRequests != 1)
            {
                return;
            }

            CallRpcMaskGazeCompleted();
        }

        /// <summary>
        /// Switches the cave portal first and raises the gaze event after, so listeners run once
        /// the switch call has returned.
        /// </summary>
        [ClientRpc]
        private void RpcMaskGazeCompleted()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}", GetType().Name, "RpcMaskGazeCompleted"));    
            }
            BackToCaveIfOutside();
            this._maskGazeCompleted.Raise(this);
        }

        private int _universe1TransitionRequests;
        /// <summary>
        /// Counted like the gaze notices: only the call that brings the count to 1 broadcasts the
        /// transition.
        /// </summary>
        [Server]
        public void ServerReceivedUniverse1TransitionRequest()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}", GetType().Name, "ServerReceivedUniverse1TransitionRequest"));    
            }
            _universe1TransitionRequests++;
            
            if (_universe1TransitionRequests != 1)
            {
                return;
            }

            CallRpcRequestTransitionToUniverse1();
        }

        /// <summary>
        /// Same order as RpcMaskGazeCompleted: portal switch, then the transition event.
        /// </summary>
        [ClientRpc]
        private void RpcRequestTransitionToUniverse1()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}", GetType().Name, "RpcRequestTransitionToUniverse1"));    
            }
            BackToCaveIfOutside();
            this._requestTransitionToUniverse1.Raise(this);
        }

        /// <summary>
        /// Picks a start one second ahead of the current network time to leave room for delivery:
        /// at 100.0, clients are told 101.0.
        /// </summary>
        [Server]
        public void ServerScheduleLoops()
        {
            var serverStartTime = NetworkTimeManager.CurrentTime + 1.0;
            CallRpcScheduleLoops(serverStartTime);
        }

        /// <summary>
        /// Only private connections use the server's start time; on any other connection type each
        /// client starts one second after its own clock on receipt, so starts differ by delivery
        /// delay.
        /// </summary>
        [ClientRpc]
        private void RpcScheduleLoops(double serverStartTime)
        {
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkManager.NetworkConnectionType.Private)
            {
                MonoSingleton<MusicManager>.Instance.ClientScheduleLoops(serverStartTime);
            }
            else
            {
                MonoSingleton<MusicManager>.Instance.ClientScheduleLoops(NetworkTimeManager.CurrentTime + 1.0);
            }
        }

        /// <summary>
        /// The enum travels as an int, written as a packed unsigned value, and is cast back to
        /// AudioLayer on each client.
        /// </summary>
        [Server]
        public void ServerSetLayerIsMuted(AudioLayer layer, bool isMuted)
        {
            CallRpcMuteLayer((int) layer, isMuted);
        }

        [ClientRpc]
        private void RpcMuteLayer(int layer, bool isMuted)
        {
            MonoSingleton<MusicManager>.Instance.LocalSetLayerIsMuted((AudioLayer) layer, isMuted);
        }

        /// <summary>
        /// Turns a relative delay into one absolute network time shared by all clients: at 200.0
        /// with delay 2.5, every client schedules the song for 202.5.
        /// </summary>
        [Server]
        public void ServerScheduleSong(float delay)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2}", GetType().Name, "ServerScheduleSong", delay));    
            }
            var scheduledSongStartTime = NetworkTimeManager.CurrentTime + delay;
            CallRpcScheduleSong(scheduledSongStartTime);
        }

        /// <summary>
        /// Passes the absolute time through unchanged, whatever the connection type, unlike
        /// RpcScheduleLoops.
        /// </summary>
        [ClientRpc]
        private void RpcScheduleSong(double scheduledSongStartTime)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2}", GetType().Name, "RpcScheduleSong", scheduledSongStartTime));    
            }
            MonoSingleton<MusicManager>.Instance.ClientScheduleSongSynced(scheduledSongStartTime);
        }

        /// <summary>
        /// Flags in fixed order, uppercase when true: authority, local player, client, server, then
        /// netId. On a host without authority that is not the local player, netId 5 gives [alCS:5].
        /// </summary>
        private string PlayerInfo()
        {
            return string.Format("[{0}{1}{2}{3}:{4}]",
                hasAuthority ? 'A' : 'a',
                isLocalPlayer ? 'L' : 'l',
                isClient ? 'C' : 'c',
                isServer ? 'S' : 's',
                netId);
        }

        /// <summary>
        /// RPC ids, assigned in the static constructor and written into each outgoing call so
        /// receivers can find the matching Invoke method.
        /// </summary>
        private static int kRpcRpcAllClientsBumped;
        private static int kRpcRpcFirstPlayerEnteredCave;
        private static int kRpcRpcPlayerUnlockedGlyph;
        private static int kRpcRpcMaskGazeCompleted;
        private static int kRpcRpcRequestTransitionToUniverse1;
        private static int kRpcRpcScheduleLoops;
        private static int kRpcRpcMuteLayer;
        private static int kRpcRpcScheduleSong;

        /// <summary>
        /// Dirty bits 1 to 8 follow the SyncVar order and must match OnSerialize and OnDeserialize.
        /// </summary>
        public int Network_playerCount
        {
            get
            {
                return _playerCount;
            }
            set
            {
                // SetSyncVar stores the value and sets the bit only when it differs from the
                // current one, so writing the same count again sends nothing.
                SetSyncVar(value, ref _playerCount, 1u);
            }
        }

        public int Network_bumpedPlayerCount
        {
            get
            {
                return _bumpedPlayerCount;
            }
            set
            {
                SetSyncVar(value, ref _bumpedPlayerCount, 2u);
            }
        }

        public SyncPose Network_dummyCloudAnchorPose
        {
            get
            {
                return _dummyCloudAnchorPose;
            }
            set
            {
                SetSyncVar(value, ref _dummyCloudAnchorPose, 4u);
            }
        }

        /// <summary>
        /// Dirty bit 8. The hook assigns the field itself, so the value is marked dirty before the
        /// hook runs; afterwards SetSyncVar would see no change and clients would never get the id.
        /// When a local client runs on this server, the hook is called directly here.
        /// </summary>
        public string Network_networkedCloudAnchorId
        {
            get
            {
                return _networkedCloudAnchorId;
            }
            set
            {
                SetSyncVar(value, ref _networkedCloudAnchorId, 8u);
                // The guard keeps a nested set of this property during the hook from calling the
                // hook a second time.
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    AnchorIdChangeHook(value);
                    syncVarHookGuard = false;
                }
            }
        }

        /// <summary>
        /// Each Invoke method is a static dispatcher registered for one RPC id; it refuses to run
        /// without an active client and reads arguments in the order the matching CallRpc method
        /// wrote them.
        /// </summary>
        protected static void InvokeRpcRpcAllClientsBumped(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAllClientsBumped called on server.");
                return;
            }
            ((HostCommunication)obj).RpcAllClientsBumped();
        }

        protected static void InvokeRpcRpcFirstPlayerEnteredCave(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcFirstPlayerEnteredCave called on server.");
                return;
            }
            ((HostCommunication)obj).RpcFirstPlayerEnteredCave(reader.ReadPackedUInt32());
        }

        protected static void InvokeRpcRpcPlayerUnlockedGlyph(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcPlayerUnlockedGlyph called on server.");
                return;
            }
            ((HostCommunication)obj).RpcPlayerUnlockedGlyph(reader.ReadString());
        }

        protected static void InvokeRpcRpcMaskGazeCompleted(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcMaskGazeCompleted called on server.");
                return;
            }
            ((HostCommunication)obj).RpcMaskGazeCompleted();
        }

        protected static void InvokeRpcRpcRequestTransitionToUniverse1(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcRequestTransitionToUniverse1 called on server.");
                return;
            }
            ((HostCommunication)obj).RpcRequestTransitionToUniverse1();
        }

        protected static void InvokeRpcRpcScheduleLoops(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcScheduleLoops called on server.");
                return;
            }
            ((HostCommunication)obj).RpcScheduleLoops(reader.ReadDouble());
        }

        /// <summary>
        /// Reads the layer and then the flag, the order CallRpcMuteLayer writes them; changing the
        /// order on one side only would misread the message.
        /// </summary>
        protected static void InvokeRpcRpcMuteLayer(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcMuteLayer called on server.");
                return;
            }
            ((HostCommunication)obj).RpcMuteLayer((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        protected static void InvokeRpcRpcScheduleSong(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcScheduleSong called on server.");
                return;
            }
            ((HostCommunication)obj).RpcScheduleSong(reader.ReadDouble());
        }

        /// <summary>
        /// Each CallRpc method refuses to run without an active server, then writes two header
        /// shorts, the RPC id, this object's netId and the arguments, and sends them to clients on
        /// channel 0.
        /// </summary>
        public void CallRpcAllClientsBumped()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAllClientsBumped called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcAllClientsBumped);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcAllClientsBumped");
        }

        public void CallRpcFirstPlayerEnteredCave(uint clientId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcFirstPlayerEnteredCave called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcFirstPlayerEnteredCave);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // Arguments follow netId; InvokeRpcRpcFirstPlayerEnteredCave reads this value back
            // with ReadPackedUInt32.
            networkWriter.WritePackedUInt32(clientId);
            SendRPCInternal(networkWriter, 0, "RpcFirstPlayerEnteredCave");
        }

        public void CallRpcPlayerUnlockedGlyph(string glyphSetupName)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcPlayerUnlockedGlyph called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcPlayerUnlockedGlyph);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(glyphSetupName);
            SendRPCInternal(networkWriter, 0, "RpcPlayerUnlockedGlyph");
        }

        public void CallRpcMaskGazeCompleted()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcMaskGazeCompleted called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcMaskGazeCompleted);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcMaskGazeCompleted");
        }

        public void CallRpcRequestTransitionToUniverse1()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcRequestTransitionToUniverse1 called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcRequestTransitionToUniverse1);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcRequestTransitionToUniverse1");
        }

        public void CallRpcScheduleLoops(double serverStartTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcScheduleLoops called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcScheduleLoops);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(serverStartTime);
            SendRPCInternal(networkWriter, 0, "RpcScheduleLoops");
        }

        public void CallRpcMuteLayer(int layer, bool isMuted)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcMuteLayer called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcMuteLayer);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)layer);
            networkWriter.Write(isMuted);
            SendRPCInternal(networkWriter, 0, "RpcMuteLayer");
        }

        public void CallRpcScheduleSong(double scheduledSongStartTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcScheduleSong called on client.");
                return;
            }
            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcScheduleSong);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(scheduledSongStartTime);
            SendRPCInternal(networkWriter, 0, "RpcScheduleSong");
        }

        /// <summary>
        /// Binds each RPC id to its Invoke method. Ids must be identical in every build that
        /// connects, or the call is not dispatched.
        /// </summary>
        static HostCommunication()
        {
            // Each id is stored in its static before registration, since the CallRpc methods read
            // the same static when sending.
            kRpcRpcAllClientsBumped = -1865407872;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcAllClientsBumped, InvokeRpcRpcAllClientsBumped);
            kRpcRpcFirstPlayerEnteredCave = -743341481;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcFirstPlayerEnteredCave, InvokeRpcRpcFirstPlayerEnteredCave);
            kRpcRpcPlayerUnlockedGlyph = -1554220540;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcPlayerUnlockedGlyph, InvokeRpcRpcPlayerUnlockedGlyph);
            kRpcRpcMaskGazeCompleted = 582021398;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcMaskGazeCompleted, InvokeRpcRpcMaskGazeCompleted);
            kRpcRpcRequestTransitionToUniverse1 = 1673150097;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcRequestTransitionToUniverse1, InvokeRpcRpcRequestTransitionToUniverse1);
            kRpcRpcScheduleLoops = -414508460;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcScheduleLoops, InvokeRpcRpcScheduleLoops);
            kRpcRpcMuteLayer = 2119700756;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcMuteLayer, InvokeRpcRpcMuteLayer);
            kRpcRpcScheduleSong = -705899408;
            RegisterRpcDelegate(typeof(HostCommunication), kRpcRpcScheduleSong, InvokeRpcRpcScheduleSong);
            NetworkCRC.RegisterBehaviour("HostCommunication", 0);
        }

        /// <summary>
        /// Must mirror OnDeserialize. A full state is every field in SyncVar order; a delta is the
        /// dirty mask, then each changed field in bit order. The mask is written even when nothing
        /// changed.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Full state for a newly observing client: all four fields in SyncVar order with no
            // mask, and the method reports that data was written.
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)_playerCount);
                writer.WritePackedUInt32((uint)_bumpedPlayerCount);
                WriteSyncPose(writer, _dummyCloudAnchorPose);
                writer.Write(_networkedCloudAnchorId);
                return true;
            }
            // The flag makes the mask go out once, just before the first changed field. With dirty
            // bits 10 (bits 2 and 8), the output is mask 10, then _bumpedPlayerCount, then the
            // anchor id.
            bool flag = false;
            if ((syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)_playerCount);
            }
            if ((syncVarDirtyBits & 2u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)_bumpedPlayerCount);
            }
            if ((syncVarDirtyBits & 4u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    flag = true;
                }
                WriteSyncPose(writer, _dummyCloudAnchorPose);
            }
            if ((syncVarDirtyBits & 8u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(_networkedCloudAnchorId);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            // True only if some field was written; a mask of 0 on its own returns false.
            return flag;
        }

        /// <summary>
        /// A changed anchor id is passed to its hook, not assigned to the field.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Reads the forceAll layout and assigns all four fields directly, so the hook and the
            // resolve loop do not run for the initial anchor id.
            if (initialState)
            {
                _playerCount = (int)reader.ReadPackedUInt32();
                _bumpedPlayerCount = (int)reader.ReadPackedUInt32();
                _dummyCloudAnchorPose = ReadSyncPose(reader);
                _networkedCloudAnchorId = reader.ReadString();
                return;
            }
            // Reads the mask, then each field whose bit is set, in bit order. A mask of 5 reads
            // the player count, then the pose.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _playerCount = (int)reader.ReadPackedUInt32();
            }
            if ((num & 2) != 0)
            {
                _bumpedPlayerCount = (int)reader.ReadPackedUInt32();
            }
            if ((num & 4) != 0)
            {
                _dummyCloudAnchorPose = ReadSyncPose(reader);
            }
            if ((num & 8) != 0)
            {
                AnchorIdChangeHook(reader.ReadString());
            }
        }

        /// <summary>
        /// A SyncPose travels field by field.
        /// </summary>
        private static void WriteSyncPose(NetworkWriter writer, SyncPose pose)
        {
            // Position, rotation, then flag; ReadSyncPose must read them in this same order.
            writer.Write(pose.Position);
            writer.Write(pose.Rotation);
            writer.Write(pose.Synced);
        }

        private static SyncPose ReadSyncPose(NetworkReader reader)
        {
            return new SyncPose
            {
                Position = reader.ReadVector3(),
                Rotation = reader.ReadQuaternion(),
                Synced = reader.ReadBoolean()
            };
        }
    }
}
