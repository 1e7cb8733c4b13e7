/*
 * Runs the host waiting room. EnterState resets the panels and starts hosting through
 * EvritroNetworkManager. DoUpdate then polls the local host's player count each frame to choose
 * between the startup panel and the players panel, show the room id and gate the start button. For
 * a Private connection, two timers also run while fewer than two players are present: a per-frame
 * counter that shows the same-wifi hint, and a coroutine that, once its timeout passes, resets
 * networking, switches to Public and re-enters this same state. StartMultiplayerCameras moves on
 * to scanning, and GoBack resets and returns to host-or-join.
 */
using System.Collections;
using Evritro.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvritroNetworkConnectionType = Evritro.Networking.EvritroNetworkManager.NetworkConnectionType;

namespace Evritro.UI.States
{
    public class MPHostLobbyState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private int _minimumRequiredPlayers = 2;
        [SerializeField] private int _maximumRequiredPlayers = 4;
        [SerializeField] private TextMeshProUGUI _playerText;
        [SerializeField] private TextMeshProUGUI _roomId;
        [SerializeField] private HidableElement _startupPanel;
        [SerializeField] private HidableElement _playersPanel;
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _exitButton;
        [SerializeField] private HidableElement _maxPlayersMessage;
        [SerializeField] private HidableElement _sameWifiMessage;
        [SerializeField] private GameObject _waitForOthers;
        /// <summary>
        /// Seconds a Private host may spend with fewer than two players before
        /// RedirectToPublicConnect runs.
        /// </summary>
        [SerializeField] private float _publicConnectTimeout = 10f;
        /// <summary>
        /// Seconds of frames with fewer than two players, counted by UpdateSameWifiTimer, before
        /// the same-wifi hint shows.
        /// </summary>
        [SerializeField] private float _sameWifiMessageTimeout = 20f;

        private float _sameWifiMessageTimer = 0f;
        /// <summary>
        /// Set only on entry, and true just for Private connections, so a host that has been
        /// switched to Public never counts toward the hint.
        /// </summary>
        private bool _sameWifiTimerEnabled;
        /// <summary>
        /// Handle of the running redirect coroutine, or null when none runs; StopRedirectTimer uses
        /// the null check to skip stopping when nothing is running.
        /// </summary>
        private Coroutine _redirectTimerRoutine;
        
        private void Start()
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
            _startupPanel.HideImmediately();
            _playersPanel.HideImmediately();
            _maxPlayersMessage.HideImmediately();
            // The counter is cleared on every entry, including the re-entry after a redirect, so
            // the hint starts hidden and counts from zero.
            _sameWifiMessageTimer = 0f;
            _sameWifiMessage.HideImmediately();
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkConnectionType.Private)
            {
                _sameWifiTimerEnabled = true;
            }
            else
            {
                _sameWifiTimerEnabled = false;
            }
            
            // The redirect countdown below starts only for Private, so a re-entry after switching
            // to Public hosts without one.
            EvritroNetworkManager.Instance.InitializeHosting();
            
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkConnectionType.Private)
            {
                StartRedirectTimer(_publicConnectTimeout);
            }
            
        }

        public override void ExitState(UIStateMachine context)
        {
            // Stopping the coroutine here keeps a countdown from firing after the player has left
            // this state.
            StopRedirectTimer();

            _rootCanvas.interactable = false;
            _rootCanvas.alpha = 0;
            _rootCanvas.gameObject.SetActive(false);
        }

        private int GetPlayersCount()
        {
            // A missing LocalHost counts as zero players, which DoUpdate treats as hosting not yet
            // up.
            return EvritroNetworkManager.Instance.LocalHost == null ? 0 : EvritroNetworkManager.Instance.LocalHost.PlayersCount;
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
            
            var playersCount = GetPlayersCount();
            _exitButton.interactable = playersCount > 0;
            // With zero players the lobby counts as still starting: the startup panel shows, exit
            // stays disabled and the rest of the update is skipped, so the same-wifi counter does
            // not advance.
            if (playersCount < 1)
            {
                _startupPanel.Show(false);
                _playersPanel.Hide();
                _sameWifiMessage.Hide();
                return;
            }

            // The waiting hint shows only while the host is alone, that is, with exactly one
            // player.
            _waitForOthers.SetActive(playersCount < 2);
            UpdateSameWifiTimer(playersCount);
            _startupPanel.Hide();
            _playersPanel.Show(false);
            _roomId.text = EvritroNetworkManager.Instance.GetGameId();
            // Inclusive bounds; with the defaults min 2 and max 4, one player disables start,
            // three enable it, and five disable it and also show the max-players message below.
            _startButton.interactable =
                playersCount >= _minimumRequiredPlayers && playersCount <= _maximumRequiredPlayers;
            if (playersCount > _maximumRequiredPlayers)
            {
                _maxPlayersMessage.Show(false);
            }
            else
            {
                _maxPlayersMessage.Hide();
            }
            _playerText.text = playersCount.ToString();
        }

        private void UpdateSameWifiTimer(int playersCount)
        {
            if (!_sameWifiTimerEnabled)
            {
                return;
            }

            // The counter grows by frame time only below two players and drops back to zero once a
            // second player is present; with the 20 s default, the hint appears on the first frame
            // past 20 s spent alone.
            if (playersCount < 2)
            {
                _sameWifiMessageTimer += Time.deltaTime;
                if (_sameWifiMessageTimer > _sameWifiMessageTimeout)
                {
                    _sameWifiMessage.Show(false);
                }
            }
            else
            {
                _sameWifiMessageTimer = 0f;
                _sameWifiMessage.Hide();
            }
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void StartMultiplayerCameras()
        {
            EvritroNetworkManager.Instance.StopMatchmaking();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostScan);
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
        }
        
        /// <summary>
        /// Timer relating to detecting incorrect wifi for host, redirects a private host to public hosting if no other player joins in time
        /// </summary>
        private void StartRedirectTimer(float timer)
        {
            StopRedirectTimer();
            _redirectTimerRoutine = StartCoroutine(RedirectTimerRoutine(timer));
        }
        
        /// <summary>
        /// Polls every half second rather than every frame, and measures unbroken time below two
        /// players, because any poll that sees two or more resets startTime. Example with timer 10:
        /// a host who stays alone is redirected on the first poll past 10 s, while a second player
        /// seen at 4 s restarts the 10 s count from the last poll at which two were present.
        /// </summary>
        private IEnumerator RedirectTimerRoutine(float timer)
        {
            var wait = new WaitForSeconds(0.5f);
            var startTime = Time.time;
            while (true)
            {
                yield return wait;
                
                if (GetPlayersCount() < 2)
                {
                    if (Time.time > startTime + timer)
                    {
                        // Cleared before redirecting, so the ExitState called inside
                        // RedirectToPublicConnect finds no routine and does not stop this one
                        // mid-step; yield break then ends it.
                        _redirectTimerRoutine = null;
                        RedirectToPublicConnect();
                        yield break;
                    }
                }
                else
                {
                    startTime = Time.time;
                }
            }
        }

        private void RedirectToPublicConnect()
        {
            // Re-enters this same state instead of transitioning, so the lobby UI resets and
            // hosting restarts as Public, and EnterState then leaves both the same-wifi counter
            // and the redirect countdown off. The null context is not read by this class's enter
            // and exit methods.
            EvritroNetworkManager.Instance.Reset();
            EvritroNetworkManager.Instance.SetConnectionType(EvritroNetworkConnectionType.Public);
            ExitState(null);
            EnterState(null);
        }

        private void StopRedirectTimer()
        {
            if (_redirectTimerRoutine == null)
            {
                return;
            }

            StopCoroutine(_redirectTimerRoutine);
            _redirectTimerRoutine = null;
        }
    }
}
