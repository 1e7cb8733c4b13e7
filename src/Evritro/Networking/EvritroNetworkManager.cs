/*
 * Sets up multiplayer on top of UNet's NetworkManager in one of two modes. Private finds hosts and
 * clients by LAN broadcast discovery and a 4-digit game ID; Public lists matches on the matchmaker
 * under a 6-digit ID. Hosting and client startup pick their path from _connectionType, run as
 * coroutines, and end in StartHost or StartClient; join requests go through _joinGameRoutine one
 * at a time. Four tripwire flags decide when losing the network, losing focus, a client disconnect
 * or a server dropping below two players sends the UI to an error state. Reset tears down the
 * session but keeps the manager; ShutDown also destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evritro.Audio.Network;
using Evritro.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

namespace Evritro.Networking
{
	/// <summary>
	/// Awake fetches both required components with GetComponent. NetworkTimeManager is not
	/// required, so _networkTimeManager can be null and is only used by StartMultiplayer.
	/// </summary>
	[RequireComponent(typeof(EvritroNetworkDiscovery))]
	[RequireComponent(typeof(MultiCastLock))]
	public class EvritroNetworkManager : NetworkManager
	{
		#region Enums

		/// <summary>
		/// None is the default value of _connectionType. Until a type is set, InitializeClient and
		/// InitializeHosting only log an error and StopMatchmaking does nothing.
		/// </summary>
		public enum NetworkConnectionType
		{
			None,
			Private,
			Public
		}

		#endregion

		#region Properties

		public NetworkPlayer LocalPlayer { get; set; }
		public HostCommunication LocalHost { get; set; }
		public NetworkTimeSyncObject TimeSync { get; set; }
		public static MultiplayerState MultiplayerState { get; set; }
		/// <summary>
		/// Set in Awake and cleared in OnDestroy and ShutDown, so the most recently awakened
		/// manager is the one all static helpers read.
		/// </summary>
		public static EvritroNetworkManager Instance { get; private set; }
		public EvritroNetworkManager.NetworkConnectionType ConnectionType => _connectionType;

		public void SetConnectionType(EvritroNetworkManager.NetworkConnectionType connectionType)
		{
			_connectionType = connectionType;
		}

		/// <summary>
		/// Always picks Private; nothing about the network is probed.
		/// </summary>
		public void DetectConnectionType()
		{
			SetConnectionType(NetworkConnectionType.Private);
		}

		/// <summary>
		/// True only after both LocalPlayer and LocalHost have been assigned; this class never
		/// assigns either of them.
		/// </summary>
		public static bool MultiPlayerActive => Instance != null && Instance.LocalPlayer != null && Instance.LocalHost != null;
		/// <summary>
		/// The Unity bool conversion on LocalHost treats a destroyed HostCommunication as absent,
		/// so this returns false after teardown.
		/// </summary>
		public static bool IsServer => Instance != null && (Instance.LocalHost && Instance.LocalHost.isServer);

		#endregion

		#region Serialized Variables

		[SerializeField] private GameObject _hostCommunicationPrefab;
		[SerializeField] private bool _showLog;

		#endregion

		#region Timeouts/Sample Rates

		[Header("Custom Variables")]
		[SerializeField] private float _maxSecondsSpentLookingForOtherHosts = 1;
		[SerializeField] private float _clientGamesRefreshInterval = 3;
		[SerializeField] private float _clientConnectTimeOut = 30;
		[SerializeField] private int _maxPlayer = 4;
		#endregion

		#region Fields

		/// <summary>
		/// The discovery loops replace this list with the one from GetHostData rather than updating
		/// it, so a reference taken earlier keeps the old contents.
		/// </summary>
		public List<MultiplayerSessionInfo> ActiveGameList { get; private set; } = new List<MultiplayerSessionInfo>();
		/// <summary>
		/// Holds the running private client or host startup coroutine so a later InitializeClient
		/// or InitializeHosting can stop it. The public client path never sets it.
		/// </summary>
		private Coroutine _startupSequence;

		/// <summary>
		/// Each tripwire is only a flag; Update, OnApplicationFocus, OnClientDisconnect and
		/// OnServerDisconnect read them to decide whether to move the UI to an error state.
		/// </summary>
		private bool _wifiTripwire;
		private bool _disconnectTripwire;
		private bool _lostFocusTripwire;
		private bool _lessThanTwoPlayersTripwire;

		/// <summary>
		/// Holds a 4-digit ID in Private mode and a 6-digit ID in Public mode, or the ID of the
		/// session being joined.
		/// </summary>
		private string _gameId;
		private EvritroNetworkDiscovery _networkDiscovery;
		private MultiCastLock _multicastLock;
		private HostCommunication _hostCommunication;
		private NetworkTimeManager _networkTimeManager;
		private NetworkConnectionType _connectionType;
		/// <summary>
		/// Non-null while a join is running. Every exit path of both join routines sets it back to
		/// null, which lets the next join start.
		/// </summary>
		private Coroutine _joinGameRoutine;

		#endregion

		#region Unity Functions

		private void Awake()
		{
			NetworkLogging.Enabled = _showLog;

			Instance = this;
			_networkDiscovery = GetComponent<EvritroNetworkDiscovery>();
			_multicastLock = GetComponent<MultiCastLock>();
			_networkTimeManager = GetComponent<NetworkTimeManager>();

			// Initializes the transport layer once, here in Awake, before any host or client can
			// be started.
			NetworkTransport.Init();
		}

		private void OnDestroy()
		{
			Instance = null;

			ShutDown();
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			// Reacts only when focus is lost while the tripwire is set; regaining focus is
			// ignored.
			if (hasFocus || !_lostFocusTripwire)
			{
				return;
			}

			UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MPNetworkDisconnectedState);
		}

		private void Update()
		{
			// Checked every frame, so while the tripwire is set and the device is off the LAN, the
			// transition is requested on each frame.
			if (_wifiTripwire && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpNoNetworkState);
			}
		}

		#endregion

		#region Public Functions

		public void SetWifiTripwire(bool enable)
		{
			_wifiTripwire = enable;
		}

		public void SetDisconnectTripwire(bool enable)
		{
			_disconnectTripwire = enable;
		}

		public void SetFocusLostTripwire(bool enable)
		{
			_lostFocusTripwire = enable;
		}

		public void SetLessThanTwoPlayersTripwire(bool enable)
		{
			_lessThanTwoPlayersTripwire = enable;
		}

		/// <summary>
		/// Does nothing for None. In Public mode the match is only unlisted from the server side,
		/// because only the host owns the listing.
		/// </summary>
		public void StopMatchmaking()
		{
			switch (_connectionType)
			{
				case NetworkConnectionType.Private:
				{
					if (_networkDiscovery.running)
					{
						_networkDiscovery.StopBroadcast();
					}

					break;
				}
				case NetworkConnectionType.Public:
					if (IsServer)
					{
						UnlistPublicMatch();
					}

					break;
			}
		}

		/// <summary>
		/// Unlike ShutDown, this destroys the session objects before stopping networking and keeps
		/// the manager alive. _lessThanTwoPlayersTripwire keeps its current value.
		/// </summary>
		public void Reset()
		{
			SetWifiTripwire(false);
			SetDisconnectTripwire(false);
			SetFocusLostTripwire(false);

			if (LocalPlayer)
			{
				Destroy(LocalPlayer.gameObject);
			}

			if (_hostCommunication)
			{
				Destroy(_hostCommunication.gameObject);
			}

			if (TimeSync)
			{
				Destroy(TimeSync.gameObject);
			}

			StopMatchmaking();
			StopHost();
			StopClient();
			StopServer();

			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] Network successfully reset.");
			}

			if (UIStateMachine.Instance)
			{
				UIStateMachine.Instance.SetConnecting(false);
			}
		}

		/// <summary>
		/// Stops networking first, then destroys the session objects and the manager's own
		/// GameObject, and clears Instance.
		/// </summary>
		private void ShutDown()
		{
			SetWifiTripwire(false);
			SetDisconnectTripwire(false);
			SetFocusLostTripwire(false);

			StopMatchmaking();
			StopHost();
			StopClient();
			StopServer();

			if (LocalPlayer)
			{
				Destroy(LocalPlayer.gameObject);
			}

			if (_hostCommunication)
			{
				Destroy(_hostCommunication.gameObject);
			}

			if (TimeSync)
			{
				Destroy(TimeSync.gameObject);
			}

			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] Network successfully shut down.");
			}

			Destroy(gameObject);

			Instance = null;

			if (UIStateMachine.IsSingletonAvailable)
			{
				UIStateMachine.Instance.SetConnecting(false);
			}

			return;
		}

		/// <summary>
		/// Private mode starts the discovery listener as a tracked coroutine with the Wi-Fi
		/// tripwire on; Public mode only starts the matchmaker.
		/// </summary>
		public void InitializeClient()
		{
			if (_startupSequence != null)
			{
				StopCoroutine(_startupSequence);
				// A client discovery loop stopped here never reaches its release of the lock.
				_multicastLock.StopAcquiringLocks();
			}

			switch (_connectionType)
			{
				case NetworkConnectionType.Private:
				{
					SetWifiTripwire(true);
					_startupSequence = StartCoroutine(StartupPrivateClientRoutine());
					break;
				}
				case NetworkConnectionType.Public:
				{
					SetWifiTripwire(false);
					StartupPublicClient();
					break;
				}
				default:
					Debug.LogError($"[{nameof(EvritroNetworkManager)}] Invalid connection type set: {_connectionType}");
					break;
			}
		}

		/// <summary>
		/// Listens for host broadcasts and republishes ActiveGameList every
		/// _clientGamesRefreshInterval seconds until discovery stops acting as a client, for
		/// example when StopMatchmaking stops it during a join.
		/// </summary>
		private IEnumerator StartupPrivateClientRoutine()
		{
			if (!_networkDiscovery.Initialize())
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] Could not init network discovery!");
				yield break;
			}

			if (!_networkDiscovery.StartAsClient())
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] Could not start as client!");
				yield break;
			}

			_networkDiscovery.ClearDiscoveredList();

			_multicastLock.StartAcquiringLocks();

			WaitForSeconds waitForSeconds = new WaitForSeconds(_clientGamesRefreshInterval);

			while (_networkDiscovery.isClient)
			{
				ActiveGameList = _networkDiscovery.GetHostData();

				// Iterates backwards so that removing an entry doesn't skip the next one. With an
				// interval of 3 at Time.time 10, an entry last updated at 6.5 is 3.5 s old and is
				// dropped.
				for (int i = ActiveGameList.Count - 1; i >= 0; i--)
				{
					if (Time.time - ActiveGameList[i].LastUpdated >= _clientGamesRefreshInterval)
					{
						ActiveGameList.Remove(ActiveGameList[i]);
					}
				}

				yield return waitForSeconds;
			}

			_multicastLock.StopAcquiringLocks();
		}

		private void StartupPublicClient()
		{
			StartMatchMaker();
		}

		#region Private Connection

		public void JoinPrivateGame(MultiplayerSessionInfo info)
		{
			if (_joinGameRoutine != null)
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] {nameof(JoinPrivateGame)} already in progress.");
				return;
			}

			_joinGameRoutine = StartCoroutine(JoinPrivateGameCoroutine(info));
		}

		/// <summary>
		/// networkAddress must be set before StartClient reads it. StopMatchmaking then stops the
		/// discovery listener, which also ends the StartupPrivateClientRoutine loop.
		/// </summary>
		private IEnumerator JoinPrivateGameCoroutine(MultiplayerSessionInfo info)
		{
			UIStateMachine.Instance.SetConnecting(true);
			SetDisconnectTripwire(true);

			networkAddress = info.ip;
			_gameId = info.gameId;

			StartClient();
			StopMatchmaking();

			// After a 0.1 s pause, the loop checks the timeout and then waits 1 s. The 30
			// one-second waits run out after about 30.1 s, and the next pass resets and shows the
			// disconnected state unless the network became active first.
			float timeOut = 30;

			yield return new WaitForSeconds(0.1f);
			do
			{
				if (timeOut <= 0)
				{
					_joinGameRoutine = null;
					Reset();
					UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MPNetworkDisconnectedState);
					yield break;
				}

				yield return new WaitForSeconds(1);
				timeOut--;
			} while (!isNetworkActive);

			_joinGameRoutine = null;
		}

		#endregion

		#region Public Connection

		public void JoinPublicGame(string gameId, Action onInvalidGameId)
		{
			if (_joinGameRoutine != null)
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] {nameof(JoinPublicGame)} already in progress.");
				return;
			}

			_gameId = gameId;
			_joinGameRoutine = StartCoroutine(JoinPublicGameRoutine(gameId, onInvalidGameId));
		}

		private IEnumerator JoinPublicGameRoutine(string gameId, Action onInvalidGameId)
		{
			UIStateMachine.Instance.SetConnecting(true);
			SetDisconnectTripwire(true);

			MatchInfoSnapshot matchInfoSnapshot = null;

			// The callback leaves matchInfoSnapshot null when no listed match carries this ID, and
			// the invalid-ID action then runs.
			yield return StartCoroutine(GetPublicMatch(gameId, (snapshot) => { matchInfoSnapshot = snapshot; }));

			if (matchInfoSnapshot == null)
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] {nameof(JoinPublicGame)} Could not find match {gameId}.");
				UIStateMachine.Instance.SetConnecting(false);
				_joinGameRoutine = null;
				onInvalidGameId?.Invoke();
				yield break;
			}

			// Stays null if the join callback has not run, and the check below treats that the
			// same as a failed join.
			bool? isConnected = null;
			MatchInfo newMatchInfo = null;

			yield return matchMaker.JoinMatch(matchInfoSnapshot.networkId, string.Empty, string.Empty, string.Empty, 0, 0, (success, info, data) =>
			{
				isConnected = success;
				newMatchInfo = data;

				if (NetworkLogging.Enabled)
				{
					Debug.Log($"[{nameof(EvritroNetworkManager)}] Join match {data}");
				}
			});

			yield return new WaitForSeconds(0.1f);

			if (isConnected == false || isConnected == null)
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] {nameof(JoinPublicGame)} Could not connect {gameId}.");
				_joinGameRoutine = null;
				UIStateMachine.Instance.SetConnecting(false);
				yield break;
			}

			StartClient(newMatchInfo);

			// Unlike the private join, this waits before it checks. With the default of 30 it
			// gives up right after the 30th one-second wait.
			float timeOut = _clientConnectTimeOut;
			do
			{
				yield return new WaitForSeconds(1);
				timeOut--;

				if (NetworkLogging.Enabled)
				{
					Debug.Log($"[{nameof(EvritroNetworkManager)}] Network active: {isNetworkActive}");
				}

				if (timeOut <= 0)
				{
					_joinGameRoutine = null;
					Reset();
					UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MPNetworkDisconnectedState);
					yield break;
				}
			} while (!isNetworkActive);

			_joinGameRoutine = null;
		}

		/// <summary>
		/// Asks for up to 10 matches whose name matches gameId and reports the last one, or null
		/// when none match. It then yields one frame at a time until the callback has run.
		/// </summary>
		private IEnumerator GetPublicMatch(string gameId, Action<MatchInfoSnapshot> onFinished)
		{
			bool isDone = false;

			matchMaker.ListMatches(0, 10, gameId, false, 0, 0, (success, info, data) =>
			{
				onFinished(data.Count > 0 ? data[data.Count - 1] : null);
				isDone = true;
			});

			while (!isDone)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Logs the network ID and name of up to 10 listed matches of any name.
		/// </summary>
		private void LogPublicMatches()
		{
			matchMaker.ListMatches(0, 10, string.Empty, false, 0, 0, (success, info, data) =>
			{
				Debug.Log($"Matches found: {data.Count}");

				foreach (MatchInfoSnapshot snap in data)
				{
					Debug.Log($"{snap.networkId}, {snap.name}");
				}
			});
		}

		#endregion

		public override void OnClientConnect(NetworkConnection conn)
		{
			// When the current state is the host lobby it stays there; any other state moves to
			// the client lobby.
			UIStateMachine.Instance.SetConnecting(false);
			base.OnClientConnect(conn);

			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] OnClientConnect");
			}

			if (!UIStateMachine.Instance.IsCurrentState(UIStateMachine.Instance.MpHostLobbyState))
			{
				UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpClientLobbyState);
			}
		}

		public override void OnClientDisconnect(NetworkConnection conn)
		{
			UIStateMachine.Instance.SetConnecting(false);

			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] OnClientDisconnect");
			}

			// Stops the client on every disconnect, but the error screen only appears when the
			// disconnect tripwire is set.
			StopClient();

			if (_disconnectTripwire)
			{
				UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MPNetworkDisconnectedState);
			}
		}

		public override void OnClientError(NetworkConnection conn, int errorCode)
		{
			UIStateMachine.Instance.SetConnecting(false);
			Debug.LogError($"[{nameof(EvritroNetworkManager)}] OnClientError {errorCode} ({conn})");
			StopClient();
		}

		#region Host Function

		/// <summary>
		/// Stops any earlier startup coroutine the same way InitializeClient does. Both modes then
		/// run a tracked host coroutine.
		/// </summary>
		public void InitializeHosting()
		{
			if (_startupSequence != null)
			{
				StopCoroutine(_startupSequence);
				// A client discovery loop stopped here never reaches its release of the lock.
				_multicastLock.StopAcquiringLocks();
			}

			switch (_connectionType)
			{
				case NetworkConnectionType.Private:
				{
					SetWifiTripwire(true);
					_startupSequence = StartCoroutine(StartupPrivateHostRoutine());
					break;
				}
				case NetworkConnectionType.Public:
				{
					SetWifiTripwire(false);
					_startupSequence = StartCoroutine(StartupPublicHostRoutine());
					break;
				}
				default:
					Debug.LogError($"[{nameof(EvritroNetworkManager)}] Invalid connection type set: {_connectionType}");
					break;
			}
		}

		public void StartMultiplayer()
		{
			// Time sync is only started for Private sessions; Public ones skip it.
			if (ConnectionType == NetworkConnectionType.Private)
			{
				_networkTimeManager.StartTimeSync();
			}
		}

		public string GetGameId()
		{
			return _gameId;
		}

		#region Custom Connection

		/// <summary>
		/// Listens as a discovery client before hosting, so that IDs already in use nearby are
		/// known when this host picks its own.
		/// </summary>
		private IEnumerator StartupPrivateHostRoutine()
		{
			float timeSpentListening = 0.0f;

			// Clears NetworkServer's static state from any earlier session before a new host
			// starts.
			NetworkServer.Reset();

			if (!_networkDiscovery.Initialize())
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] Could not init network discovery!");
				yield break;
			}

			if (!_networkDiscovery.StartAsClient())
			{
				Debug.LogError($"[{nameof(EvritroNetworkManager)}] Could not start as client!");
				yield break;
			}

			_networkDiscovery.ClearDiscoveredList();

			while (_networkDiscovery.isClient)
			{
				// With the default of 1 s at about 60 fps, roughly 60 frames pass before an ID is
				// chosen.
				if (timeSpentListening >= _maxSecondsSpentLookingForOtherHosts)
				{
					if (NetworkLogging.Enabled)
					{
						Debug.Log($"[{nameof(EvritroNetworkManager)}] Checking for existing hosts...");
					}

					ActiveGameList = _networkDiscovery.GetHostData();
					_gameId = GetAvailablePrivateGameId();

					if (NetworkLogging.Enabled)
					{
						Debug.Log($"[{nameof(EvritroNetworkManager)}] Using UGID: {_gameId}");
					}

					// Stops the listening discovery so it can be initialized again and restarted
					// as a broadcaster.
					StopMatchmaking();

					_networkDiscovery.Initialize();

					// Set before StartAsServer so that listening clients receive this host's game
					// ID.
					_networkDiscovery.broadcastData = _gameId;

					StartHost();

					_networkDiscovery.StartAsServer();

					break;
				}

				yield return null;

				timeSpentListening += Time.deltaTime;
			}

			// Runs after the loop, which ends once the host has started.
			_hostCommunication = Instantiate(_hostCommunicationPrefab).GetComponent<HostCommunication>();
			NetworkServer.Spawn(_hostCommunication.gameObject);
		}

		#endregion

		#region Putblic Connection

		private IEnumerator StartupPublicHostRoutine()
		{
			NetworkServer.Reset();
			StartMatchMaker();

			yield return StartCoroutine(CreateValidPublicGameId());

			// The match is named with the 6-digit game ID, and the flag makes it listed, which is
			// what lets JoinPublicGame find it by name.
			matchMaker.CreateMatch(_gameId, (uint)_maxPlayer, true, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchCreated);
			yield break;
		}

		private IEnumerator CreateValidPublicGameId()
		{
			bool? isValidGameId = null;

			// Repeats until a name-filtered listing returns no match for the new ID.
			while (!isValidGameId.HasValue || isValidGameId == false)
			{
				// Cleared before each request so the result from the previous pass can't end the
				// inner wait early.
				isValidGameId = null;
				_gameId = CreateRandomNumberId(6);
				matchMaker.ListMatches(0, 1, _gameId, false, 0, 0, (success, info, data) => { isValidGameId = data.Count == 0; });

				while (!isValidGameId.HasValue)
				{
					yield return null;
				}
			}
		}

		private void OnMatchCreated(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] {nameof(OnMatchCreated)} Success:{success}, ExtendedInfo:{extendedInfo}, matchInfo:{matchInfo}");
			}

			// A failed creation only logs; no host starts and no error state is shown.
			if (!success)
			{
				return;
			}

			StartHost(matchInfo);

			_hostCommunication = Instantiate(_hostCommunicationPrefab).GetComponent<HostCommunication>();
			NetworkServer.Spawn(_hostCommunication.gameObject);
		}

		#endregion

		public override void OnServerConnect(NetworkConnection conn)
		{
			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] {nameof(OnServerConnect)}");
			}

			base.OnServerConnect(conn);
		}

		public override void OnServerDisconnect(NetworkConnection conn)
		{
			if (NetworkLogging.Enabled)
			{
				Debug.Log($"[{nameof(EvritroNetworkManager)}] {nameof(OnServerDisconnect)}");
			}

			base.OnServerDisconnect(conn);
			// Players are destroyed before numPlayers is read, so the count below already excludes
			// this connection.
			NetworkServer.DestroyPlayersForConnection(conn);

			if (!_lessThanTwoPlayersTripwire)
			{
				return;
			}

			if (numPlayers < 2)
			{
				if (NetworkLogging.Enabled)
				{
					Debug.Log($"[{nameof(EvritroNetworkManager)}] Less than two players: Disconnect");
				}

				UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MPNetworkDisconnectedState);
			}
			else
			{
				_hostCommunication.AllBumpedCheck();
			}
		}

		#endregion

		/// <summary>
		/// Draws a 4-digit ID and rescans ActiveGameList from the start each time a duplicate is
		/// found, so the result differs from every listed gameId.
		/// </summary>
		private string GetAvailablePrivateGameId()
		{
			string id = CreateRandomNumberId(4);

			for (int i = 0; i < ActiveGameList.Count; i++)
			{
				MultiplayerSessionInfo info = ActiveGameList[i];

				if (NetworkLogging.Enabled)
				{
					Debug.Log($"{info.ip} : {info.gameId}");
				}

				if (info.gameId != id)
				{
					continue;
				}

				if (NetworkLogging.Enabled)
				{
					Debug.Log($"[{nameof(EvritroNetworkManager)}] Duplicate UGID detected!");
				}

				id = CreateRandomNumberId(4);
				// The loop's i++ turns -1 into 0, so the new ID is checked against the whole list
				// again.
				i = -1;
			}

			return id;
		}

		private static string CreateRandomNumberId(int length)
		{
			// Range is exclusive at the top, so length 4 gives 1 to 9999. The "0000" format pads
			// the number, so 42 becomes "0042"; "0000" itself is never produced.
			int randomValue = UnityEngine.Random.Range(1, (int)Mathf.Pow(10, length));
			string formatter = new string('0', length);
			string id = string.Format($"{{0:{formatter}}}", randomValue);
			return id;
		}

		private static string CreateRandomCharacterId(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			System.Text.StringBuilder result = new System.Text.StringBuilder(length);

			for (int i = 0; i < length; i++)
			{
				int index = UnityEngine.Random.Range(0, chars.Length);
				result.Append(chars[index]);
			}

			return result.ToString();
		}

		private void UnlistPublicMatch()
		{
			if (matchMaker != null)
			{
				// Sets the current match as unlisted so it no longer appears in listings, and does
				// nothing when there is no matchmaker.
				matchMaker.SetMatchAttributes(matchInfo.networkId, false, 0, (success, info) =>
				{
					if (NetworkLogging.Enabled)
					{
						Debug.Log($"[{nameof(EvritroNetworkManager)}] Match hidden");
					}
				});
			}
		}

		#endregion
	}
}
