/*
 * Private join list. Init builds a fixed pool of game-slot objects, and each DoUpdate reconciles
 * that pool with EvritroNetworkManager.ActiveGameList, deactivating slots whose game is gone and
 * handing new games to free slots. An empty list shows the null-state panel. Entering starts the
 * client and a redirect coroutine; if the list stays empty for the timeout, networking is reset,
 * the type is set to Public and the state machine moves to the public join menu. GameSelected
 * joins a chosen game through JoinPrivateGame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evritro.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace Evritro.UI.States
{
    public class MPJoinPrivateMenuState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        /// <summary>
        /// Pool size; listed games beyond this many slots get no row.
        /// </summary>
        [SerializeField] private int _maxGames;
        [SerializeField] private GameObject _multiplayerSlotPrefab;
        [SerializeField] private GameObject _multiplayerSlotParent;
        [SerializeField] private HidableElement _nullState;
        [SerializeField] private HidableElement _sameWifiMessage;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private float _publicConnectTimeout = 10f;
        [SerializeField] private float _sameWifiMessageTimeout = 20f;

        private float _sameWifiMessageTimer = 0f;
        /// <summary>
        /// Built once in Init and reused by toggling GameObjects; DoUpdate treats an active slot as
        /// one that shows a game.
        /// </summary>
        private List<MultiplayerGameSlot> _multiplayerSlots;
        private Coroutine _redirectTimerRoutine;

        public override void Init(UIStateMachine context)
        {
            _multiplayerSlots = new List<MultiplayerGameSlot>();
            // Every iteration uses the same prefab, so a prefab without MultiplayerGameSlot fails
            // on the first instance, logs an error and leaves the pool empty.
            for (var i = 0; i < _maxGames; i++)
            {
                var slotObject = Instantiate(_multiplayerSlotPrefab, _multiplayerSlotParent.transform);
                var slot = slotObject.GetComponent<MultiplayerGameSlot>();
                if (slot == null)
                {
                    Debug.LogError("Multiplayer Session visuals initialized incorrectly!");
                    break;
                }
                _multiplayerSlots.Add(slot);
            }
        }

        public override void EnterState(UIStateMachine context)
        {
            _scrollRect.enabled = true;
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
            _sameWifiMessage.HideImmediately();
            _sameWifiMessageTimer = 0f;
            
            EvritroNetworkManager.Instance.InitializeClient();
            // The countdown starts on every entry, whatever the connection type.
            StartRedirectTimer(_publicConnectTimeout);
        }

        public override void ExitState(UIStateMachine context)
        {
            StopRedirectTimer();
            
            _rootCanvas.interactable = false;
            _rootCanvas.alpha = 0;
            _rootCanvas.gameObject.SetActive(false);
        }

        public void GameSelected(MultiplayerSessionInfo info)
        {
            EvritroNetworkManager.Instance.JoinPrivateGame(info);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
            var previousGames = EvritroNetworkManager.Instance.ActiveGameList;

            // First pass: any active slot whose gameId no longer appears in the list is
            // deactivated. The query loop acts as an existence test and breaks on the first match.
            foreach (var game in _multiplayerSlots)
            {
                if (!game.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var found = false;
                foreach (var unused in from prevGame in previousGames where game.Info.gameId == prevGame.gameId select prevGame)
                {
                    found = true;
                    break;
                }

                if (!found)
                {
                    game.gameObject.SetActive(false);
                }
            }
            
            // Second pass: each listed game that no active slot already shows gets the first
            // inactive slot, or is skipped while every slot is busy. Example: with slots showing A
            // and B and a list of B and C, the first pass hides A, then C takes the first inactive
            // slot, which may be the one A used.
            if (EvritroNetworkManager.Instance.ActiveGameList.Count > 0)
            {
                _nullState.Hide();
                _sameWifiMessage.Hide();
                foreach (var addedGame in EvritroNetworkManager.Instance.ActiveGameList)
                {
                    var found = false;
                    foreach (var unused in from slot in _multiplayerSlots where slot.gameObject.activeInHierarchy where slot.Info.gameId == addedGame.gameId select addedGame)
                    {
                        found = true;
                        break;
                    }

                    if (found)
                    {
                        continue;
                    }
                    foreach (var slot in _multiplayerSlots)
                    {
                        if (slot.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        
                        slot.Init(addedGame);
                        break;
                    }
                }
            }
            else
            {
                _nullState.Show(false);
                _sameWifiMessageTimer += Time.deltaTime;
            }
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            // The connection type is detected again after the reset, so host-or-join sees a fresh
            // value instead of the Public set by a redirect.
            EvritroNetworkManager.Instance.DetectConnectionType();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
        }
        
        /// <summary>
        /// Timer relating to detecting incorrect wifi for joiner, redirects to public joining if no games are found in time
        /// </summary>
        private void StartRedirectTimer(float timer)
        {
            StopRedirectTimer();
            _redirectTimerRoutine = StartCoroutine(RedirectTimerRoutine(timer));
        }
        
        /// <summary>
        /// Polls every half second; the countdown runs only while the list is empty, and any poll
        /// that sees a game restarts it. Example with timer 10: with no games from entry, the
        /// redirect comes on the first poll past 10 s, while a game seen at 7 s moves the deadline
        /// to at least 17 s.
        /// </summary>
        private IEnumerator RedirectTimerRoutine(float timer)
        {
            var wait = new WaitForSeconds(0.5f);
            var startTime = Time.time;
            while (true)
            {
                yield return wait;
                
                if (EvritroNetworkManager.Instance.ActiveGameList.Count <= 0)
                {
                    if (Time.time > startTime + timer)
                    {
                        // Cleared before the transition, so the StopRedirectTimer in ExitState
                        // does not stop this routine from inside it; yield break then ends it.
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
            EvritroNetworkManager.Instance.Reset();
            EvritroNetworkManager.Instance.SetConnectionType(EvritroNetworkManager.NetworkConnectionType.Public);
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpJoinPublicMenuState);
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
