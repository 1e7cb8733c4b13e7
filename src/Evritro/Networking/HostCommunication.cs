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
    public partial class HostCommunication : NetworkBehaviour
    {
        [Header("Events to Raise")]
        [SerializeField]
        private GameEvent _allPlayersSynced;

        [SerializeField]
        private GameEventInt _firstClientEnteredCave;

        [SerializeField]
        private GameEvent _maskGazeCompleted;

        [SerializeField]
        private GameEvent _requestTransitionToUniverse1;


        [Space]
        [SerializeField]
        private ARSceneSetup _arSceneSetup;

        [Space]
        [Header("Glyph Bindings")]
        [SerializeField]
        private GlyphSetup[] _glyphs;

        /// <summary>
        /// Synced to all clients, so every device reads the host's count of players that have
        /// bumped.
        /// </summary>
        [SyncVar]
        private int _playerCount;

        [SyncVar]
        private int _bumpedPlayerCount;

        public int PlayersCount
        {
            get { return this._playerCount; }
            set { _playerCount = value; }
        }
        public int BumpedPlayersCount
        {
            get { return _bumpedPlayerCount; }
        }


        /// <summary>
        /// Stays unsynced (Synced false) until SetDummyCloudAnchorPose runs, so readers should
        /// check IsDummyCloudAnchorPoseSynced before using the pose.
        /// </summary>
        [SyncVar]
        private SyncPose _dummyCloudAnchorPose;

        public bool IsDummyCloudAnchorPoseSynced
        {
            get { return _dummyCloudAnchorPose.Synced; }
        }
        public Pose DummyCloudAnchorPose
        {
            get
            {
                return new Pose(_dummyCloudAnchorPose.Position, _dummyCloudAnchorPose.Rotation);
            }
        }

        private void Start()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] Host instantiated: {1} {2}", GetType().Name, name, PlayerInfo()));
            }

            // Registers this object as the manager's host reference on every peer that spawns it,
            // so other code reaches the host through the manager.
            EvritroNetworkManager.Instance.LocalHost = this;
        }
        public void SetDummyCloudAnchorPose(Pose pose)
        {
            // A whole new struct is assigned so the SyncVar sees a change and sends position,
            // rotation and the Synced flag together.
            this._dummyCloudAnchorPose = new SyncPose()
            {
                Position = pose.position,
                Rotation = pose.rotation,
                Synced = true
            };
        }

        /// <summary>
        /// The hook runs on clients when the host changes the id, and that is what starts anchor
        /// resolving there.
        /// </summary>
        [SyncVar(hook = "AnchorIdChangeHook")]
        private string _networkedCloudAnchorId;

        private Coroutine _anchorResolveRoutine;

        private void AnchorIdChangeHook(string anchorId)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] Cloud Anchor set: {1} {2}", GetType().Name, anchorId, PlayerInfo()));
            }

            // When a hook is set, UNet does not write the new value itself, so the field is
            // assigned here before the routine reads it.
            _networkedCloudAnchorId = anchorId;

            // Stops any routine still running for an earlier id, so only the newest id is
            // resolved.
            if (_anchorResolveRoutine != null)
            {
                StopCoroutine(_anchorResolveRoutine);
                _anchorResolveRoutine = null;
            }

            _anchorResolveRoutine = StartCoroutine(ResolveCloudAnchorRoutine());
        }

        private int _playersEnteredCaveCount;

        private IEnumerator ResolveCloudAnchorRoutine()
        {
            // Resolving is only tried after the local player has finished scanning the area,
            // checked every 0.25 seconds.
            while (!EvritroNetworkManager.Instance.LocalPlayer.AreaScanFinished)
            {
                yield return new WaitForSeconds(0.25f);
            }
            // Retries once a second until the AR manager reports a hosted anchor, so a failed or
            // slow resolve is simply tried again.
            while (!this._arSceneSetup.ArManager.GetHostedAnchor())
            {
                this._arSceneSetup.ArManager.ResolveHostedAnchorFromId(this._networkedCloudAnchorId);
                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Setting the SyncVar on the server sends the id to clients, where the hook starts
        /// resolving.
        /// </summary>
        public void SetCloudAnchorId(string anchorId)
        {
            _networkedCloudAnchorId = anchorId;
        }

        private Dictionary<string, GlyphSetup> _glyphTable;
        /// <summary>
        /// Builds the lookup on first use, keyed by each GlyphSetup's object name. Two glyphs with
        /// the same name make Add throw, and a name not in the table makes the lookup throw.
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

        private void BackToCaveIfOutside()
        {
            // Returns when the dimension is already switched, so a second call does not switch it
            // back.
            if (_arSceneSetup.CavePortal.OuterPortal.Portal.dimensionSwitched)
            {
                return;
            }
            this._arSceneSetup.CaveEnvironment.StartGlitch();
            this._arSceneSetup.CavePortal.OuterPortal.Portal.SwitchDimensions();
        }

        public void AllBumpedCheck()
        {
            // Fires only when the count equals numPlayers exactly. For example, with 3 players the
            // RPC goes out on the third bump, and a fourth bump does not send it again.
            if (this._bumpedPlayerCount == EvritroNetworkManager.Instance.numPlayers)
            {
                RpcAllClientsBumped();
            }
        }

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
            // The host's own player object skips this event and only the other peers raise it.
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

        [Server]
        public void ServerReceivedClientBumped(string message)
        {
            // Every bump report counts, including a repeat from the same client.
            _bumpedPlayerCount = _bumpedPlayerCount + 1;

            if (NetworkLogging.Enabled)
            {
                Debug.Log(
                    string.Format(
                        "[{0}] Client Bumped {1}: {2}/{3} {4}", GetType().Name, message,
                        _bumpedPlayerCount, EvritroNetworkManager.Instance.numPlayers, PlayerInfo()));    
            }
            
            this.AllBumpedCheck();
        }

        [Server]
        public void ServerReceivedPlayerEnteredCave(uint clientId)
        {
            // The counter never resets, so only the first entry in this session is broadcast.
            _playersEnteredCaveCount++;

            // Ignore every user that isn't the first to enter
            if (_playersEnteredCaveCount != 1)
            {
                return;
            }

            this.RpcFirstPlayerEnteredCave(clientId);
        }

        [ClientRpc]
        private void RpcPlayerUnlockedGlyph(string glyphSetupName)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2} {3}",
                    GetType().Name, "RpcPlayerUnlockedGlyph", glyphSetupName, PlayerInfo()));
            }
            // The name must match a GlyphSetup in _glyphs on every client, or the lookup throws.
            this.GetGlyph(glyphSetupName).OnRemoteUnlockGlyph();
        }

        [Server]
        public void ServerReceivedPlayerUnlockedGlyph(string glyphSetupName)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2} {3}",
                    GetType().Name, "ServerReceivedPlayerUnlockedGlyph", glyphSetupName, PlayerInfo()));    
            }
            
            this.RpcPlayerUnlockedGlyph(glyphSetupName);
        }

        private int _maskUnlockRequests;
        [Server]
        public void ServerReceivedMaskGazeCompleted()
        {
            Debug.Log(string.Format("[{0}] {1}", GetType().Name, "ServerReceivedMaskGazeCompleted"));
            _maskUnlockRequests++;
            
            // Several players may finish the gaze. Only the first report is forwarded, so the
            // event is raised once per session.
            if (_maskUnlockRequests != 1)
            {
                return;
            }

            RpcMaskGazeCompleted();
        }

        [ClientRpc]
        private void RpcMaskGazeCompleted()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}", GetType().Name, "RpcMaskGazeCompleted"));    
            }
            // Any player still outside the cave is switched back before the milestone event is
            // raised.
            BackToCaveIfOutside();
            this._maskGazeCompleted.Raise(this);
        }

        private int _universe1TransitionRequests;
        [Server]
        public void ServerReceivedUniverse1TransitionRequest()
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}", GetType().Name, "ServerReceivedUniverse1TransitionRequest"));    
            }
            _universe1TransitionRequests++;
            
            // Only the first request triggers the transition, and later ones are dropped.
            if (_universe1TransitionRequests != 1)
            {
                return;
            }

            RpcRequestTransitionToUniverse1();
        }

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

        [Server]
        public void ServerScheduleLoops()
        {
            // Starting one second ahead gives the RPC time to reach clients before the start time.
            // For example, a server time of 50.0 schedules loops at 51.0.
            var serverStartTime = NetworkTimeManager.CurrentTime + 1.0;
            RpcScheduleLoops(serverStartTime);
        }

        [ClientRpc]
        private void RpcScheduleLoops(double serverStartTime)
        {
            // Private sessions use the server's start time as sent. Other connection types start
            // one second after each client's own current time.
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkManager.NetworkConnectionType.Private)
            {
                MonoSingleton<MusicManager>.Instance.ClientScheduleLoops(serverStartTime);
            }
            else
            {
                MonoSingleton<MusicManager>.Instance.ClientScheduleLoops(NetworkTimeManager.CurrentTime + 1.0);
            }
        }

        [Server]
        public void ServerSetLayerIsMuted(AudioLayer layer, bool isMuted)
        {
            // The enum travels as an int and is cast back on the client.
            RpcMuteLayer((int) layer, isMuted);
        }

        [ClientRpc]
        private void RpcMuteLayer(int layer, bool isMuted)
        {
            MonoSingleton<MusicManager>.Instance.LocalSetLayerIsMuted((AudioLayer) layer, isMuted);
        }

        [Server]
        public void ServerScheduleSong(float delay)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2}", GetType().Name, "ServerScheduleSong", delay));    
            }
            // For example, a current time of 120.0 and a delay of 2.5 give a start time of 122.5,
            // shared by all clients.
            var scheduledSongStartTime = NetworkTimeManager.CurrentTime + delay;
            RpcScheduleSong(scheduledSongStartTime);
        }

        [ClientRpc]
        private void RpcScheduleSong(double scheduledSongStartTime)
        {
            if (NetworkLogging.Enabled)
            {
                Debug.Log(string.Format("[{0}] {1}: {2}", GetType().Name, "RpcScheduleSong", scheduledSongStartTime));    
            }
            MonoSingleton<MusicManager>.Instance.ClientScheduleSongSynced(scheduledSongStartTime);
        }

        private string PlayerInfo()
        {
            // Each letter is uppercase when its flag is true. For example, a non-authority,
            // non-local client-and-server object with netId 3 gives "[alCS:3]".
            return string.Format("[{0}{1}{2}{3}:{4}]",
                hasAuthority ? 'A' : 'a',
                isLocalPlayer ? 'L' : 'l',
                isClient ? 'C' : 'c',
                isServer ? 'S' : 's',
                netId);
        }
    }
}
