/*
 * Per-connection player object for UNet. In Start, the host's own player is marked as hosting, a
 * local player registers with the manager, and a remote player gets an avatar under the cave
 * platform with a color index. On the server, Update mirrors UI state into a synced phase and the
 * manager's tripwire, and clients react to phase changes through PhaseChangeSyncHook. Local pose
 * flows from UpdateRemotePosition to CmdSetCavePosition and then RpcSetCavePosition, and
 * LateUpdate eases remote avatars toward it. Other client signals reach LocalHost as commands. The
 * Call and Invoke pairs and OnSerialize/OnDeserialize carry these messages and the two synced
 * fields.
 */
using System;
using System.Runtime.InteropServices;
using Evritro.AR;
using Evritro.GameElements.Glyphs;
using Evritro.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace Evritro.Networking
{
    public class NetworkPlayer : NetworkBehaviour
    {
        [SerializeField]
        private GameObject _remoteVisualizePrefab;

		[SerializeField]
		private ARSceneSetup _arSceneSetup;

        /// <summary>
        /// Synced with dirty bit 1. It is set true in Start only on the object that is both local
        /// player and server, i.e. the host's own player. Remote copies read it to give the host's
        /// avatar color index 0.
        /// </summary>
        [SyncVar]
        private bool _isHostingPlayer;

		/// <summary>
		/// Sent as its int value 0 to 3 through _hostSyncPhase. The server uses -1 when the UI is
		/// in none of these states, and the hook's default branch ignores that value.
		/// </summary>
		private enum CloudSyncPhase
		{
			HostScanning,
			HostAdjustingPlaySpace,
			HostStartingAnchorHosting,
			HostAwaitingCompany,
		}

		/// <summary>
		/// Synced with dirty bit 2. Update writes it every server frame, and on clients each
		/// received change is passed to PhaseChangeSyncHook.
		/// </summary>
		[SyncVar(hook = "PhaseChangeSyncHook")]
		private int _hostSyncPhase;

        private GameObject _remoteVisualize;

		public bool AreaScanFinished { get; set; }

		/// <summary>
		/// Minimum movement, in world units relative to the platform, before a new position is
		/// sent; Start squares it into _syncDistanceSqr.
		/// </summary>
		[SerializeField]
		[Header("Remote Position Syncing")]
		private float _positionSyncDistance = 0.1f;
		/// <summary>
		/// Minimum seconds between two sends from UpdateRemotePosition.
		/// </summary>
		[SerializeField]
		private float _positionSyncRate = 0.25f;
		/// <summary>
		/// Per-second factor for LateUpdate's easing of the remote avatar toward the received
		/// position.
		/// </summary>
		[SerializeField]
		private float _interpolationSpeed = 1f;

		private float _lastPositionSyncTime;
		/// <summary>
		/// Sender side: the platform-relative offset sent last, against which new positions are
		/// measured.
		/// </summary>
		private Vector3 _lastSyncedCavePosition;
		/// <summary>
		/// Receiver side: the latest platform-relative target set by RpcSetCavePosition, used as
		/// the avatar's local position goal.
		/// </summary>
		private Vector3 _syncedCavePosition;
		private Quaternion _syncedPlayerRotation;

		private Transform _remotePositionTransformNode;

		private float _syncDistanceSqr;

		/// <summary>
		/// Static, so it is shared by every NetworkPlayer on this device. Non-host remote players
		/// take color indices 1, 2, 3 and then 1 again, in the order their Start runs. Counter 0
		/// gives index 1 and moves to 1; counter 2 gives index 3 and wraps to 0.
		/// </summary>
		private static int _colorCounter;

		/// <summary>
		/// Message ids set in the static constructor. The Call methods write them, and registration
		/// maps them back to the Invoke handlers.
		/// </summary>
		private static int kCmdCmdSetCavePosition;
		private static int kRpcRpcSetCavePosition;
		private static int kCmdCmdClientBumped;
		private static int kCmdCmdEnteredCave;
		private static int kCmdCmdMaskGazeCompleted;
		private static int kCmdCmdRequestTransitionToUniverse1;
		private static int kCmdCmdPlayerUnlockedGlyph;

        // Use this for initialization
        void Start()
        {
	        // Squared once so UpdateRemotePosition can compare against sqrMagnitude; the default
	        // 0.1 becomes 0.01.
	        _syncDistanceSqr = _positionSyncDistance * _positionSyncDistance;
			// Requires _arSceneSetup and its CavePlatform to be assigned; every synced position is
			// relative to this transform.
			_remotePositionTransformNode = _arSceneSetup.CavePlatform.transform;
            AreaScanFinished = false;

            if (isLocalPlayer && isServer)
            {
                Network_isHostingPlayer = true;
            }

            if (!isLocalPlayer)
            {
                if (NetworkLogging.Enabled)
                {
                    Debug.Log($"[{nameof(NetworkPlayer)}] Remote player instantiated: {name} {PlayerInfo()}");
                }

                // Parented to the platform so that the localPosition set in LateUpdate is already
                // in cave space.
                _remoteVisualize = Instantiate(_remoteVisualizePrefab, _remotePositionTransformNode);

                // The host's player keeps index 0 and does not advance the shared counter.
                var colorIndex = 0;
                if (!_isHostingPlayer)
                {
                    colorIndex = _colorCounter + 1;
                    _colorCounter = (_colorCounter + 1) % 3;
                }

                _remoteVisualize.GetComponent<PlayerAvatar>().Initialize(colorIndex);
            }
            else
            {
                if (NetworkLogging.Enabled)
                {
                    Debug.Log($"[{nameof(NetworkPlayer)}] Local player instantiated: {name} {PlayerInfo()}");
                }

                EvritroNetworkManager.Instance.LocalPlayer = this;
            }
        }

		private void Update()
		{
            // Only the server drives the phase and the tripwire; clients learn the phase through
            // the synced field.
            if (!isServer)
			{
				return;
			}

			var state = UIStateMachine.Instance;

			// Copies the manager's numPlayers into LocalHost every frame.
			EvritroNetworkManager.Instance.LocalHost.PlayersCount = EvritroNetworkManager.Instance.numPlayers;

			// Each of the four host setup states maps to its phase and keeps the tripwire on; any
			// other state turns the tripwire off and sets phase -1. For example, in MpHostSync1
			// the phase becomes 2.
			if (state.MpHostScan.IsCurrentState())
			{
				Network_hostSyncPhase = (int)CloudSyncPhase.HostScanning;
				EvritroNetworkManager.Instance.SetLessThanTwoPlayersTripwire(true);
			}
			else if(state.MpHostPlayspace.IsCurrentState())
			{
				Network_hostSyncPhase = (int) CloudSyncPhase.HostAdjustingPlaySpace;
				EvritroNetworkManager.Instance.SetLessThanTwoPlayersTripwire(true);
			}
			else if(state.MpHostSync1.IsCurrentState())
			{
				Network_hostSyncPhase = (int) CloudSyncPhase.HostStartingAnchorHosting;
				EvritroNetworkManager.Instance.SetLessThanTwoPlayersTripwire(true);
			}
			else if (state.MpHostSync2.IsCurrentState())
			{
				Network_hostSyncPhase = (int) CloudSyncPhase.HostAwaitingCompany;
				EvritroNetworkManager.Instance.SetLessThanTwoPlayersTripwire(true);
			}
			else
			{
				EvritroNetworkManager.Instance.SetLessThanTwoPlayersTripwire(false);
				Network_hostSyncPhase = -1;
			}
		}

		private void LateUpdate()
		{
			// Only remote copies have an avatar, so local players skip this.
			if (!_remoteVisualize)
			{
				return;
			}

			// Lerp clamps its fraction to 1. At 60 fps with speed 1, the avatar covers about 1/60
			// of the remaining gap per frame, and any frame where deltaTime times speed reaches 1
			// snaps it onto the target.
			_remoteVisualize.transform.localPosition =
				Vector3.Lerp(_remoteVisualize.transform.localPosition, _syncedCavePosition, Time.deltaTime * _interpolationSpeed);
		}

		private void OnDestroy()
		{
			// The avatar is a child of the cave platform, not of this object, so without this it
			// would outlive the player.
			if (_remoteVisualize)
			{
				Destroy(_remoteVisualize);
			}
		}

		public void UpdateRemotePosition(Vector3 playerPosition, Quaternion playerRotation)
		{
			// Needs strictly more than _positionSyncRate seconds since the last attempt. The
			// timestamp below is taken before the distance check, so a dropped small move still
			// starts a new wait. With a rate of 0.25, a call at 1.0 blocks further calls up to
			// 1.25.
			if (Time.time - _lastPositionSyncTime <= _positionSyncRate)
			{
				return;
			}

			_lastPositionSyncTime = Time.time;

			// Takes the offset from the platform and turns it into the platform's frame by undoing
			// its rotation; scale is not removed. For example, with the platform turned 90° about
			// Y, a world offset of (1,0,0) becomes (0,0,1).
			var positionDelta = playerPosition - _remotePositionTransformNode.position;
			positionDelta = Quaternion.Inverse(_remotePositionTransformNode.rotation) * positionDelta;
			var syncDelta = positionDelta - _lastSyncedCavePosition;

			// Compared with the last sent offset rather than the previous call, so slow drift adds
			// up. With a 0.1 threshold and 0.06 of movement per check, 0.06 is dropped and 0.12 is
			// sent.
			if (syncDelta.sqrMagnitude < _syncDistanceSqr)
			{
				return;
			}

			_lastSyncedCavePosition = positionDelta;

			// The rotation goes out as given, in world space, unlike the position.
			CallCmdSetCavePosition(_lastSyncedCavePosition, playerRotation);
		}

		/// <summary>
		/// Runs on the server and rebroadcasts the values to the clients' copies of this player,
		/// the sender's own copy included.
		/// </summary>
		[Command]
		void CmdSetCavePosition(Vector3 cavePosition, Quaternion rotation)
		{
			CallRpcSetCavePosition(cavePosition, rotation);
		}

		/// <summary>
		/// Only stores the values; LateUpdate then moves the avatar, which exists only on remote
		/// copies.
		/// </summary>
		[ClientRpc]
		void RpcSetCavePosition(Vector3 cavePosition, Quaternion rotation)
		{
			_syncedCavePosition = cavePosition;
			_syncedPlayerRotation = rotation;
		}

        /// <summary>
        /// Returns at once on the server. On clients only HostScanning has an effect, moving the UI
        /// to MpClientScan1; the other phases and -1 do nothing.
        /// </summary>
        void PhaseChangeSyncHook(int phase)
        {
            if (isServer)
            {
                return;
            }

            switch ((CloudSyncPhase)phase)
            {
                case CloudSyncPhase.HostScanning:
                    UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpClientScan1);
                    break;
                case CloudSyncPhase.HostAdjustingPlaySpace:
                    break;
                case CloudSyncPhase.HostStartingAnchorHosting:
                    break;
                case CloudSyncPhase.HostAwaitingCompany:
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Sets only the local flag; nothing is sent to the server. Start resets the flag to false.
		/// </summary>
		public void SignalScanFinished()
		{
			if (!isClient)
			{
				throw new Exception($"[{nameof(NetworkPlayer)}] {nameof(SignalScanFinished)} can only be called on client. {PlayerInfo()}");
			}

			AreaScanFinished = true;
		}

		/// <summary>
		/// Throws instead of sending when not a client; the device name is the message the host
		/// receives.
		/// </summary>
		public void SignalBump()
		{
			if (!isClient)
			{
				throw new Exception($"[{nameof(NetworkPlayer)}] {nameof(SignalBump)} can only be called on client. {PlayerInfo()}");
			}

			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(NetworkPlayer)}] Send bump signal to host. {PlayerInfo()}");
			}

			CallCmdClientBumped(SystemInfo.deviceName);
		}

		/// <summary>
		/// Sends only the glyph setup's object name, as a string.
		/// </summary>
		public void PlayerUnlockedGlyph(GlyphSetup glyphSetup)
		{
			CallCmdPlayerUnlockedGlyph(glyphSetup.name);
		}

		[Command]
		private void CmdClientBumped(string message)
		{
			EvritroNetworkManager.Instance.LocalHost.ServerReceivedClientBumped(message);
		}

		/// <summary>
		/// The server passes this player object's netId value, which identifies the player that
		/// entered.
		/// </summary>
		[Command]
		public void CmdEnteredCave()
		{
			EvritroNetworkManager.Instance.LocalHost.ServerReceivedPlayerEnteredCave(netId.Value);
		}

		[Command]
		public void CmdMaskGazeCompleted()
		{
			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(NetworkPlayer)}] {nameof(CmdMaskGazeCompleted)} {PlayerInfo()}");
			}
			EvritroNetworkManager.Instance.LocalHost.ServerReceivedMaskGazeCompleted();
		}

		[Command]
		public void CmdRequestTransitionToUniverse1()
		{
			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(NetworkPlayer)}] {nameof(CmdRequestTransitionToUniverse1)} {PlayerInfo()}");
			}
			EvritroNetworkManager.Instance.LocalHost.ServerReceivedUniverse1TransitionRequest();
		}
		
		[Command]
		private void CmdPlayerUnlockedGlyph(string glyphSetupName)
		{
			EvritroNetworkManager.Instance.LocalHost.ServerReceivedPlayerUnlockedGlyph(glyphSetupName);
		}

        /// <summary>
        /// One letter per flag, uppercase when true, followed by the netId. A local player with
        /// authority on a pure client prints "[ALCs:" followed by its id.
        /// </summary>
        private string PlayerInfo()
        {
            return $"[{(hasAuthority ? 'A' : 'a')}{(isLocalPlayer ? 'L' : 'l')}{(isClient ? 'C' : 'c')}{(isServer ? 'S' : 's')}:{netId}]";
        }
        
        void UNetVersion()
        {
        }

        /// <summary>
        /// The setter goes through SetSyncVar with bit 1, the same bit OnSerialize and
        /// OnDeserialize test for this field, so a change is marked for sending.
        /// </summary>
        public bool Network_isHostingPlayer
        {
            get
            {
                return _isHostingPlayer;
            }
            [param: In]
            set
            {
                SetSyncVar(value, ref _isHostingPlayer, 1u);
            }
        }

        /// <summary>
        /// When a local client runs alongside the server, the setter calls the hook itself.
        /// syncVarHookGuard stops a hook that sets the property again from recursing. Bit 2 then
        /// marks the field dirty.
        /// </summary>
        public int Network_hostSyncPhase
        {
            get
            {
                return _hostSyncPhase;
            }
            [param: In]
            set
            {
                int num = value;
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    PhaseChangeSyncHook(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(num, ref _hostSyncPhase, 2u);
            }
        }

        /// <summary>
        /// Server-side handler registered in the static constructor. It reads the arguments in
        /// exactly the order CallCmdSetCavePosition wrote them after the netId, and it logs and
        /// drops the call when no server is active. The other command handlers follow the same
        /// pattern.
        /// </summary>
        protected static void InvokeCmdCmdSetCavePosition(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSetCavePosition called on client.");
            }
            else
            {
                ((NetworkPlayer)obj).CmdSetCavePosition(reader.ReadVector3(), reader.ReadQuaternion());
            }
        }

        protected static void InvokeCmdCmdClientBumped(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdClientBumped called on client.");
            }
            else
            {
                ((NetworkPlayer)obj).CmdClientBumped(reader.ReadString());
            }
        }

        protected static void InvokeCmdCmdEnteredCave(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdEnteredCave called on client.");
            }
            else
            {
                ((NetworkPlayer)obj).CmdEnteredCave();
            }
        }

        protected static void InvokeCmdCmdMaskGazeCompleted(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdMaskGazeCompleted called on client.");
            }
            else
            {
                ((NetworkPlayer)obj).CmdMaskGazeCompleted();
            }
        }

        protected static void InvokeCmdCmdRequestTransitionToUniverse1(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdRequestTransitionToUniverse1 called on client.");
            }
            else
            {
                ((NetworkPlayer)obj).CmdRequestTransitionToUniverse1();
            }
        }

        protected static void InvokeCmdCmdPlayerUnlockedGlyph(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdPlayerUnlockedGlyph called on client.");
            }
            else
            {
                ((NetworkPlayer)obj).CmdPlayerUnlockedGlyph(reader.ReadString());
            }
        }

        /// <summary>
        /// Client-side sender. It logs and returns when no client is active. On the host, where
        /// isServer is true, it runs the command body directly without serializing. Otherwise it
        /// writes the header, id, netId and arguments in the order the Invoke handler reads them,
        /// then sends on channel 0. The other CallCmd methods differ only in id and arguments.
        /// </summary>
        public void CallCmdSetCavePosition(Vector3 cavePosition, Quaternion rotation)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSetCavePosition called on server.");
                return;
            }
            if (isServer)
            {
                CmdSetCavePosition(cavePosition, rotation);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSetCavePosition);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(cavePosition);
            networkWriter.Write(rotation);
            SendCommandInternal(networkWriter, 0, "CmdSetCavePosition");
        }

        public void CallCmdClientBumped(string message)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdClientBumped called on server.");
                return;
            }
            if (isServer)
            {
                CmdClientBumped(message);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdClientBumped);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(message);
            SendCommandInternal(networkWriter, 0, "CmdClientBumped");
        }

        public void CallCmdEnteredCave()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdEnteredCave called on server.");
                return;
            }
            if (isServer)
            {
                CmdEnteredCave();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdEnteredCave);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdEnteredCave");
        }

        public void CallCmdMaskGazeCompleted()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdMaskGazeCompleted called on server.");
                return;
            }
            if (isServer)
            {
                CmdMaskGazeCompleted();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdMaskGazeCompleted);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdMaskGazeCompleted");
        }

        public void CallCmdRequestTransitionToUniverse1()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdRequestTransitionToUniverse1 called on server.");
                return;
            }
            if (isServer)
            {
                CmdRequestTransitionToUniverse1();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdRequestTransitionToUniverse1);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdRequestTransitionToUniverse1");
        }

        public void CallCmdPlayerUnlockedGlyph(string glyphSetupName)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdPlayerUnlockedGlyph called on server.");
                return;
            }
            if (isServer)
            {
                CmdPlayerUnlockedGlyph(glyphSetupName);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdPlayerUnlockedGlyph);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(glyphSetupName);
            SendCommandInternal(networkWriter, 0, "CmdPlayerUnlockedGlyph");
        }

        /// <summary>
        /// Client-side handler; it reads the vector and then the rotation, matching
        /// CallRpcSetCavePosition.
        /// </summary>
        protected static void InvokeRpcRpcSetCavePosition(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetCavePosition called on server.");
            }
            else
            {
                ((NetworkPlayer)obj).RpcSetCavePosition(reader.ReadVector3(), reader.ReadQuaternion());
            }
        }

        /// <summary>
        /// Server only. Unlike the command senders it has no direct-call branch, so every call is
        /// serialized and sent.
        /// </summary>
        public void CallRpcSetCavePosition(Vector3 cavePosition, Quaternion rotation)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetCavePosition called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcSetCavePosition);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(cavePosition);
            networkWriter.Write(rotation);
            SendRPCInternal(networkWriter, 0, "RpcSetCavePosition");
        }

        /// <summary>
        /// Runs once, before the type is first used, and binds each message id to this type's
        /// Invoke handler. Ids are matched exactly, so sender and receiver must use identical
        /// values.
        /// </summary>
        static NetworkPlayer()
        {
            kCmdCmdSetCavePosition = -1280961399;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayer), NetworkPlayer.kCmdCmdSetCavePosition, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetCavePosition));
            kCmdCmdClientBumped = -1651323281;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayer), NetworkPlayer.kCmdCmdClientBumped, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdClientBumped));
            kCmdCmdEnteredCave = 1950041429;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayer), NetworkPlayer.kCmdCmdEnteredCave, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdEnteredCave));
            kCmdCmdMaskGazeCompleted = 8903083;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayer), NetworkPlayer.kCmdCmdMaskGazeCompleted, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdMaskGazeCompleted));
            kCmdCmdRequestTransitionToUniverse1 = 476550876;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayer), NetworkPlayer.kCmdCmdRequestTransitionToUniverse1, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestTransitionToUniverse1));
            kCmdCmdPlayerUnlockedGlyph = 1729859929;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayer), NetworkPlayer.kCmdCmdPlayerUnlockedGlyph, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPlayerUnlockedGlyph));
            kRpcRpcSetCavePosition = 1755122163;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NetworkPlayer), NetworkPlayer.kRpcRpcSetCavePosition, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetCavePosition));
            NetworkCRC.RegisterBehaviour("NetworkPlayer", 0);
        }

        /// <summary>
        /// With forceAll, both fields are written in a fixed order with no mask. Otherwise the
        /// dirty mask is written once, just before the first changed field, and each changed field
        /// follows in bit order. With nothing dirty, the mask is still written and false is
        /// returned. For example, if only the phase changed to 2, the output is mask 2 followed by
        /// 2.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_isHostingPlayer);
                // The int is cast to uint for packing: -1 becomes 4294967295, and the cast back to
                // int in OnDeserialize restores -1.
                writer.WritePackedUInt32((uint)_hostSyncPhase);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(_isHostingPlayer);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)_hostSyncPhase);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }

        /// <summary>
        /// Mirrors OnSerialize. The initial state reads both fields in write order with no mask;
        /// later updates read the mask and then only the flagged fields, bit 1 before bit 2.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                _isHostingPlayer = reader.ReadBoolean();
                _hostSyncPhase = (int)reader.ReadPackedUInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _isHostingPlayer = reader.ReadBoolean();
            }
            if ((num & 2) != 0)
            {
                // The received phase is handed to PhaseChangeSyncHook rather than stored in
                // _hostSyncPhase here.
                PhaseChangeSyncHook((int)reader.ReadPackedUInt32());
            }
        }
    }
}
