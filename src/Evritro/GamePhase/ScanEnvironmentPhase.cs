/*
 * Handles environment scanning after the intro. On entry it starts networking unless the game is
 * in single player, then tints the AR camera for the platform, starts the FireBaseManager AR timer
 * and runs a scan coroutine chosen by MultiplayerState. Each coroutine shows plane visualisation,
 * waits _scanWarmupTime, then checks the tracked plane area every 0.25 seconds until it exceeds
 * _minimumScanArea. Single player and host then move to PlacePortalPhase and raise
 * _startPortalPlacement. A client moves straight to SyncAnchorPhase.
 */
using System;
using System.Collections;
using DG.Tweening;
using Evritro.AR;
using Evritro.Analytics;
using Evritro.Device;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    public class ScanEnvironmentPhase : MonoBehaviour, IGamePhase
    {
        [SerializeField] [Header("Listen to Events")]
        private GameEvent _onCancelPhase;

        [SerializeField] [Header("Raise Events")]
        private GameEvent _startPortalPlacement;
        
        /// <summary>
        /// Seconds to wait after plane visualisation is enabled before the first area check.
        /// </summary>
        [SerializeField] private float _scanWarmupTime = 3f;
        [SerializeField] [Tooltip("Minimum required scanned area in square meters")] private float _minimumScanArea = 4f;
        [SerializeField] private Color _androidCameraTint = Color.gray;
        [SerializeField] private Color _iosCameraTint = Color.gray;
        
        private Coroutine _scanRoutine;
        private ARSceneSetup _arSceneSetup;
        /// <summary>
        /// Captured once on entry, so a later change to the global state does not change which scan
        /// routine runs.
        /// </summary>
        private MultiplayerState _multiplayerState;
        private GamePhaseManager _gamePhaseManager;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _gamePhaseManager = context;
            _arSceneSetup = arSceneSetup;
            gameObject.SetActive(false);
        }

        public void DisposePhase()
        {
            StopScanning();
        }

        public void EnterPhase(GamePhaseManager context)
        {
            gameObject.SetActive(true);
            _multiplayerState = EvritroNetworkManager.MultiplayerState;

            // Both host and client start networking here; single player does not.
            if (_multiplayerState != MultiplayerState.SinglePlayer)
            {
                EvritroNetworkManager.Instance.StartMultiplayer();
            }

            _onCancelPhase.AddAction(this, OnCancelPhase);
            StartScanning();
        }

        public void ExitPhase(GamePhaseManager context)
        {
            gameObject.SetActive(false);
            _onCancelPhase.RemoveAction(this, OnCancelPhase);
        }
        
        private void OnCancelPhase(UnityEngine.Object sender)
        {
            StopScanning();
            _arSceneSetup.ArManager.EnablePlaneVisualisation(false);
            // The scan is stopped before the scene reload.
            SceneReloader.Instance.Reload(string.Empty);
        }

        private void StartPlacePortalPhase()
        {
            _gamePhaseManager.TransitionTo<PlacePortalPhase>();
            // The transition runs first, so PlacePortalPhase has already subscribed its handlers
            // when listeners react to this event.
            _startPortalPlacement.Raise(this);
        }
        
        #region Scanning

        private void StartScanning()
        {
            switch (_multiplayerState)
            {
                case MultiplayerState.SinglePlayer:
                    _scanRoutine = StartCoroutine(SinglePlayerScanRoutine());
                    break;
                case MultiplayerState.Client:
                    _scanRoutine = StartCoroutine(MultiPlayerClientScanRoutine());
                    break;
                case MultiplayerState.Host:
                    _scanRoutine = StartCoroutine(MultiPlayerHostScanRoutine());
                    break;
                default:
                    // For any other state this throws before a routine is started or the camera is
                    // tinted.
                    throw new ArgumentOutOfRangeException();
            }
            
            Material camMat  = _arSceneSetup.ArManager.GetCameraMaterial();
            if (camMat)
            {
            camMat.DOColor(GetCameraTint(), 1f);
            }
            
            FireBaseManager.Instance.StartARTimer();
        }

        private Color GetCameraTint()
        {
            // Every platform other than iPhone uses the Android tint.
            return Application.platform == RuntimePlatform.IPhonePlayer ? _iosCameraTint : _androidCameraTint;
        }

        private void StopScanning()
        {
            if (_scanRoutine != null)
            {
                StopCoroutine(_scanRoutine);
                // Clearing the handle allows StopScanning to be called more than once, for example
                // on cancel and again from DisposePhase.
                _scanRoutine = null;
            }
        }

        private IEnumerator SinglePlayerScanRoutine()
        {
            _arSceneSetup.ArManager.EnablePlaneVisualisation(true);
            yield return new WaitForSeconds(_scanWarmupTime);

            bool scanningFinished = false;
            float scanSize = 0;
            
            while (!scanningFinished)
            {
                float trackedPlanesAreaSize = _arSceneSetup.ArManager.TrackedPlanesAreaSize();

                // scanSize only mirrors the latest reading, and the result is the same whether or
                // not the reading changed.
                if (trackedPlanesAreaSize != scanSize)
                {
                    scanSize = trackedPlanesAreaSize;
                }

                // Strictly greater: with the default 4 square meters, an area of exactly 4 keeps
                // scanning, while 4.1 finishes on that check.
                scanningFinished = scanSize > _minimumScanArea;

                yield return new WaitForSeconds(0.25f);
            }

            // Cleared before the transition so that a later StopScanning does not act on a routine
            // that has already finished.
            _scanRoutine = null;
            StartPlacePortalPhase();
        }
        
        private IEnumerator MultiPlayerClientScanRoutine()
        {
            //Scan area before client can join
            _arSceneSetup.ArManager.EnablePlaneVisualisation(true);
            yield return new WaitForSeconds(_scanWarmupTime);

            bool scanningFinished = false;
            while (!scanningFinished)
            {
                scanningFinished = _arSceneSetup.ArManager.TrackedPlanesAreaSize() > _minimumScanArea;
                yield return new WaitForSeconds(0.25f);
            }

            _scanRoutine = null;
            // Clients skip portal placement and go straight to anchor syncing.
            _gamePhaseManager.TransitionTo<SyncAnchorPhase>();
        }
        
        private IEnumerator MultiPlayerHostScanRoutine()
        {
            _arSceneSetup.ArManager.EnablePlaneVisualisation(true);
            yield return new WaitForSeconds(_scanWarmupTime);

            bool scanningFinished = false;
            while (!scanningFinished)
            {
                // Same strict threshold as single player, with no extra host-specific condition.
                scanningFinished = _arSceneSetup.ArManager.TrackedPlanesAreaSize() > _minimumScanArea;
                yield return new WaitForSeconds(0.25f);
            }

            _scanRoutine = null;
            StartPlacePortalPhase();
        }

        #endregion
    }
}
