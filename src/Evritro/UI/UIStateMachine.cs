/*
 * Central singleton that holds references to the UI screens and switches between them. Start
 * creates the sharing component, calls Init on the states and can begin onboarding; after that,
 * only _currentState receives Update and LateUpdate. Other code requests screens through
 * TransitionToState, which exits the old state before entering the new one and drops requests made
 * while a transition is under way. The class also keeps the message for ErrorState, plays the tap
 * sound, toggles the connecting overlay and runs one scan-warning timer at a time.
 */
using Evritro.Analytics;
using Evritro.Networking;
using Evritro.Sharing;
using Evritro.UI.States;
using System;
using System.Collections;
using Temple.GameEvents;
using Temple.System;
using Temple.UI;
using UnityEngine;
using UnityEngine.Serialization;
using VelviBex.UI;

namespace Evritro.UI
{
    public class UIStateMachine : MonoSingleton<UIStateMachine>
    {
        /// <summary>
        /// When this is set in the Inspector, Start goes straight into onboarding; otherwise some
        /// caller must call StartOnboarding.
        /// </summary>
        [SerializeField]
        private bool _autoStart = false;

        [SerializeField]
        private GameObject _sharingPrefab = null;

        /// <summary>
        /// Raised when the scan-warning timer runs out.
        /// </summary>
        [SerializeField]
        private GameEvent _scanWarningEvent = null;

        [Header("General States")]
        [SerializeField]
        private IntroSequenceState _introSequenceState = null;
        [SerializeField]
        private WaitForDownload _waitForDownload = null;
        [SerializeField]
        private SingleOrMultiState _singleOrMultiState = null;
        [SerializeField]
        private MPPublicOrPrivateState _mpPublicOrPrivateState = null;
        [SerializeField]
        private MPHostOrJoinState _mpHostOrJoinState = null;
        [SerializeField]
        private PlayState _playState = null;
        [SerializeField]
        private EndState _endState = null;

        [Header("Single Player States")]
        [SerializeField]
        private ScanState _scanState = null;
        [SerializeField]
        private PlayspaceState _playspaceState = null;

        [Header("MP Host States")]
        [SerializeField]
        private MPHostLobbyState _mpHostLobbyState = null;
        [SerializeField]
        private MPHostScan _mpHostScan = null;
        [SerializeField]
        private MPHostPlayspace _mpHostPlayspace = null;
        [SerializeField]
        private MPHostSync1 _mpHostSync1 = null;
        [SerializeField]
        private MPHostSync2 _mpHostSync2 = null;

        [Header("MP Client States")]
        [FormerlySerializedAs("_mpJoinMenuState")]
        [SerializeField]
        private MPJoinPrivateMenuState _mpJoinPrivateMenuState = null;
        [SerializeField]
        private MPJoinPublicMenuState _mpJoinPublicMenuState = null;
        [SerializeField]
        private MPClientLobbyState _mpClientLobbyState = null;
        [SerializeField]
        private MPClientScan1 _mpClientScan1 = null;
        [SerializeField]
        private MPClientScan2 _mpClientScan2 = null;
        [SerializeField]
        private MPClientSync _mpClientSync = null;

        [Header("Error States")]
        [SerializeField]
        private MPNetworkDisconnectedState _mpNetworkDisconnectedState = null;

        [SerializeField]
        private MPNoNetworkState _mpNoNetworkState = null;

        [SerializeField]
        private ErrorState _errorState = null;

        [Header("Overlays")]
        [SerializeField]
        private HidableElement _connectingOverlay = null;

        [Header("Audio")]
        [SerializeField]
        private AudioSource _uiAudioSource = null;

        /// <summary>
        /// Created from _sharingPrefab in Init; null until Start has run.
        /// </summary>
        private Sharing.Sharing _sharing = null;
        /// <summary>
        /// Null until the first transition, so Update, LateUpdate and OnDestroy check it before
        /// forwarding to it.
        /// </summary>
        private UIState _currentState = null;
        /// <summary>
        /// True only while a state's ExitState and EnterState run, so transitions requested from
        /// inside those calls are rejected.
        /// </summary>
        private bool _performingTransition = false;
        /// <summary>
        /// Handle of the running scan-warning delay, or null; it is used to allow only one timer at
        /// a time.
        /// </summary>
        private Coroutine _scanWarningTimer = null;
        [SerializeField]
        private float _scanWarningTimeout = 20f;

        public Sharing.Sharing Sharing
        {
            get
            {
                return _sharing;
            }
        }

        /// <summary>
        /// These getters expose the Inspector-assigned states so other code can pass them to
        /// TransitionToState, as in UIStateMachine.Instance.PlayState.
        /// </summary>
        public IntroSequenceState IntroSequenceState
        {
            get
            {
                return _introSequenceState;
            }
        }

        public WaitForDownload WaitForDownload
        {
            get
            {
                return _waitForDownload;
            }
        }

        public SingleOrMultiState SingleOrMultiState
        {
            get
            {
                return _singleOrMultiState;
            }
        }

        public ScanState ScanState
        {
            get
            {
                return _scanState;
            }
        }

        public PlayspaceState PlayspaceState
        {
            get
            {
                return _playspaceState;
            }
        }

        public PlayState PlayState
        {
            get
            {
                return _playState;
            }
        }

        public EndState EndState
        {
            get
            {
                return _endState;
            }
        }

        public MPPublicOrPrivateState MPPublicOrPrivateState
        {
            get
            {
                return _mpPublicOrPrivateState;
            }
        }

        public MPHostOrJoinState MpHostOrJoinState
        {
            get
            {
                return _mpHostOrJoinState;
            }
        }

        public MPHostLobbyState MpHostLobbyState
        {
            get
            {
                return _mpHostLobbyState;
            }
        }

        public MPJoinPrivateMenuState MpJoinPrivateMenuState
        {
            get
            {
                return _mpJoinPrivateMenuState;
            }
        }

        public MPJoinPublicMenuState MpJoinPublicMenuState
        {
            get
            {
                return _mpJoinPublicMenuState;
            }
        }

        public MPClientLobbyState MpClientLobbyState
        {
            get
            {
                return _mpClientLobbyState;
            }
        }

        public MPHostScan MpHostScan
        {
            get
            {
                return _mpHostScan;
            }
        }

        public MPHostPlayspace MpHostPlayspace
        {
            get
            {
                return _mpHostPlayspace;
            }
        }

        public MPHostSync1 MpHostSync1
        {
            get
            {
                return _mpHostSync1;
            }
        }

        public MPHostSync2 MpHostSync2
        {
            get
            {
                return _mpHostSync2;
            }
        }

        public MPClientScan1 MpClientScan1
        {
            get
            {
                return _mpClientScan1;
            }
        }

        public MPClientScan2 MpClientScan2
        {
            get
            {
                return _mpClientScan2;
            }
        }

        public MPClientSync MpClientSync
        {
            get
            {
                return _mpClientSync;
            }
        }

        public MPNetworkDisconnectedState MPNetworkDisconnectedState
        {
            get
            {
                return _mpNetworkDisconnectedState;
            }
        }

        public MPNoNetworkState MpNoNetworkState
        {
            get
            {
                return _mpNoNetworkState;
            }
        }

        /// <summary>
        /// Written only by SetErrorState, just before it enters the error state.
        /// </summary>
        public string ErrorMessage { get; private set; }

        private void Init()
        {
            // The sharing object is created and initialized before any state's Init call runs.
            _sharing = Instantiate(_sharingPrefab).GetComponent<Sharing.Sharing>();
            _sharing.Init();

            _waitForDownload.Init(this);
            _introSequenceState.Init(this);
            _singleOrMultiState.Init(this);
            _scanState.Init(this);
            _playState.Init(this);
            _endState.Init(this);
            _mpPublicOrPrivateState.Init(this);
            _mpHostOrJoinState.Init(this);
            _mpHostLobbyState.Init(this);
            _mpJoinPrivateMenuState.Init(this);
            _mpJoinPublicMenuState.Init(this);
            _mpClientLobbyState.Init(this);
            _mpHostScan.Init(this);
            _mpHostPlayspace.Init(this);
            _mpHostSync1.Init(this);
            _mpHostSync2.Init(this);
            _mpClientScan1.Init(this);
            _mpClientScan2.Init(this);
            _mpClientSync.Init(this);
            _mpNetworkDisconnectedState.Init(this);
            _mpNoNetworkState.Init(this);
            _errorState.Init(this);
        }

        private void Start()
        {
            Init();

            if (_autoStart)
            {
                StartOnboarding();
            }

            // A spatial blend of 0 makes the UI clip fully 2D, so its volume does not depend on
            // the listener's position.
            _uiAudioSource.playOnAwake = false;
            _uiAudioSource.spatialBlend = 0f;
        }

        public override void OnDestroy()
        {
            if (_currentState)
            {
                // Lets the active screen run its exit logic, such as removing event handlers, when
                // the machine is destroyed.
                _currentState.ExitState(this);
            }

            base.OnDestroy();
        }

        private void Update()
        {
            if (_currentState)
            {
                _currentState.DoUpdate(this);
            }
        }

        private void LateUpdate()
        {
            if (_currentState)
            {
                _currentState.DoLateUpdate(this);
            }
        }

        public void StartOnboarding()
        {
            // Under AutoRotation the device rotates only among orientations that are still
            // enabled; landscape and upside-down portrait are turned off here.
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.orientation = ScreenOrientation.AutoRotation;
            TransitionToState(IntroSequenceState);
        }

        public bool IsCurrentState(UIState state)
        {
            return state == _currentState;
        }

        public void SetErrorState(string message)
        {
            // Keeps the first error message while the error screen is up; later errors are
            // ignored.
            if (_currentState == _errorState)
            {
                return;
            }

            // Set before the transition so that ErrorState can read it from its EnterState.
            ErrorMessage = message;
            TransitionToState(_errorState);
        }

        public void TransitionToState(UIState targetState)
        {
            // StartCoroutine runs the routine up to its first yield at once, so the exit and enter
            // happen before this call returns.
            StartCoroutine(TransitionToStateCoroutine(targetState));
        }

        private IEnumerator TransitionToStateCoroutine(UIState targetState)
        {
            // Requests are ignored when a transition is in progress, when the target is already
            // current, or when it is null. Example: if state A's EnterState calls
            // TransitionToState(B), the nested coroutine finds the flag still true, so B is never
            // entered.
            if (!_performingTransition && targetState != _currentState && targetState != null)
            {
                _performingTransition = true;
                if (_currentState)
                {
                    // The old state exits while it is still current, so IsCurrentState returns
                    // true for it inside ExitState and false only afterwards.
                    _currentState.ExitState(this);
                }

                _currentState = targetState;

                _currentState.EnterState(this);

                _performingTransition = false;
            }

            // The only yield; it ends the coroutine one frame later and does not delay the
            // transition itself.
            yield return null;
        }

        public void PlayTapSound()
        {
            // Each tap restarts the clip from its beginning, even while a previous tap sound is
            // still playing.
            _uiAudioSource.Stop();
            _uiAudioSource.Play();
        }

        public void SetConnecting(bool isConnecting)
        {
            _connectingOverlay.SetHidden(!isConnecting);
        }

        public void StartScanWarningTimer()
        {
            if (_scanWarningTimer != null)
            {
                // A second start while one timer is pending keeps the first timer and its original
                // deadline.
                Debug.LogError("A scan warning timer is already running.");
                return;
            }

            // The callback clears the handle after raising the event, so the timer can be started
            // again.
            _scanWarningTimer = AsyncRunner.Delay(() =>
            {
                _scanWarningEvent.Raise(this);
                _scanWarningTimer = null;
            }, _scanWarningTimeout);
        }

        public void StopScanWarningTimer()
        {
            if (_scanWarningTimer == null)
            {
                // Stopping when no timer is pending, including after it has already fired, does
                // nothing.
                return;
            }

            AsyncRunner.StopRoutine(_scanWarningTimer);
            _scanWarningTimer = null;
        }
    }
}
