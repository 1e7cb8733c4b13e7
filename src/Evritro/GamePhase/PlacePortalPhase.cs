/*
 * Lets the player aim a reticle at a scanned lower plane and place the portal there. Each frame
 * while the phase is active, it moves the hum audio to the reticle pose and raises
 * _lookingAtScannedArea only when the hit state changes. A placement click needs a reticle hit and
 * a successfully placed anchor. In single player it then spawns the portal environment and moves
 * to OutsideCavePhase. A host instead hosts a cloud anchor and, on success, moves to
 * SyncAnchorPhase. Cancelling reloads the scene.
 */
using System;
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Evritro.Onboarding;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    public class PlacePortalPhase : MonoBehaviour, IGamePhase
    {
        [Header("Listen to Events")] [SerializeField]
        private GameEvent _onCancelPhase;

        [SerializeField] private GameEvent _onPortalPlacementClicked;

        [SerializeField] [Header("Raise Events")]
        private GameEventPose _portalPositionChosen;
        [SerializeField] private GameEventBool _lookingAtScannedArea;
        [SerializeField] private GameEventBool _cloudAnchorResolved;

        [SerializeField] [Header("Portal")] private GameObject _portalPlacementPreviewPrefab;
        [SerializeField] private AudioSource _portalPlacedAudio;
        [SerializeField] private AudioSource _portalHumAudio;

        private ARSceneSetup _arSceneSetup;
        private Coroutine _placePortalRoutine;
        private GamePhaseManager _gamePhaseManager;
        private PortalPlacementPreview _portalPlacementPreview;
        private bool _isActive;
        /// <summary>
        /// Nullable so the first check always raises the event, because null equals neither true
        /// nor false.
        /// </summary>
        private bool? _isLookingAtScannedArea;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _gamePhaseManager = context;
            _arSceneSetup = arSceneSetup;
            gameObject.SetActive(false);
        }

        public void DisposePhase()
        {
            _isActive = false;
            _onCancelPhase.RemoveAction(this, OnCancelPhase);
            _onPortalPlacementClicked.RemoveAction(this, OnPortalPlacementClicked);
            if (_placePortalRoutine != null)
            {
                StopCoroutine(_placePortalRoutine);
                _placePortalRoutine = null;
            }
        }

        public void EnterPhase(GamePhaseManager context)
        {
            gameObject.SetActive(true);

            // A new preview is created on every entry. RemovePositionPreview disposes it when
            // hosting starts or on exit.
            _portalPlacementPreview =
                Instantiate(_portalPlacementPreviewPrefab).GetComponent<PortalPlacementPreview>();
            _portalPlacementPreview.Initialize(_arSceneSetup.ArManager);

            _onPortalPlacementClicked.AddAction(this, OnPortalPlacementClicked);
            _onCancelPhase.AddAction(this, OnCancelPhase);

            _isActive = true;
            _portalHumAudio.Play();
        }

        public void ExitPhase(GamePhaseManager context)
        {
            gameObject.SetActive(false);
            _isActive = false;
            _onPortalPlacementClicked.RemoveAction(this, OnPortalPlacementClicked);
            _onCancelPhase.RemoveAction(this, OnCancelPhase);
            RemovePositionPreview();

            _arSceneSetup.ArManager.EnablePlaneVisualisation(false);
        }

        private void OnCancelPhase(UnityEngine.Object sender)
        {
            // Cancelling reloads the whole scene instead of moving back to an earlier phase.
            Device.SceneReloader.Instance.Reload(string.Empty);
        }


        private void Update()
        {
            if (!_isActive)
            {
                return;
            }

            LookingAtScannedAreaCheck();
        }

        private void LookingAtScannedAreaCheck()
        {
            bool lookingAtScannedArea = _arSceneSetup.ArManager.LowerPlaneReticleHit(out Pose pose);
            // The audio is moved before the change check, so it follows the reticle pose every
            // frame.
            _portalHumAudio.transform.position = pose.position;
            _portalHumAudio.transform.rotation = pose.rotation;

            // Example: two frames that both hit return here, and the first frame without a hit
            // raises false.
            if (lookingAtScannedArea == _isLookingAtScannedArea)
            {
                return;
            }

            _isLookingAtScannedArea = lookingAtScannedArea;
            _lookingAtScannedArea.Raise(this, lookingAtScannedArea);
        }

        private void OnPortalPlacementClicked(UnityEngine.Object sender)
        {
            // The reticle is sampled again at click time instead of reusing the last Update
            // result.
            bool hasValidPosition = _arSceneSetup.ArManager.LowerPlaneReticleHit(out var pose);

            if (!hasValidPosition)
            {
                return;
            }

            // If anchor placement fails, the click is ignored and the handler stays subscribed, so
            // the player can click again.
            if (!_arSceneSetup.ArManager.TryPlaceAnchor())
            {
                return;
            }

            MultiplayerState mpState = EvritroNetworkManager.MultiplayerState;

            switch (mpState)
            {
                case MultiplayerState.SinglePlayer:
                    CreateSinglePlayerPortal(pose);
                    break;
                case MultiplayerState.Host:
                    CreatePortalCloudAnchor(pose);
                    break;
                // Clients never reach this phase, because ScanEnvironmentPhase sends them straight
                // to SyncAnchorPhase. Any state other than single player or host throws.
                default:
                    throw new Exception($"Can not create for state {mpState}");
            }
        }

        private void CreatePortalCloudAnchor(Pose pose)
        {
            // Unlike the single-player path, the host places only the anchor cube here, not the
            // portal.
            RemovePositionPreview();

            _arSceneSetup.ArManager.EnablePlaneVisualisation(false);
            _arSceneSetup.SetAnchorPose(pose);
            _arSceneSetup.PlaceAnchorCube();
           
            // The result is raised before it is checked, so listeners learn of a failure before
            // the exception is thrown and the transition is skipped.
            _arSceneSetup.ArManager.HostLastPlacedAnchor(succeeded =>
            {
                _cloudAnchorResolved.Raise(this, succeeded);
                if (!succeeded)
                {
                    throw new Exception("Anchor hosting failed.");
                }
                _gamePhaseManager.TransitionTo<SyncAnchorPhase>();
            });
        }

        private void CreateSinglePlayerPortal(Pose pose)
        {
            PlacePortalEnvironment(pose);
            _gamePhaseManager.TransitionTo<OutsideCavePhase>();
        }
        
        private void PlacePortalEnvironment(Pose pose)
        {
            _arSceneSetup.SpawnPlayer();
            // The anchor pose is set before the portal is placed. The pose raised afterwards is
            // read back from ScenePose rather than taken from the reticle pose.
            _arSceneSetup.SetAnchorPose(pose);
            _arSceneSetup.PlacePortal();
            _arSceneSetup.CaveEnvironment.OnPortalWasPlaced();
            _portalPositionChosen.Raise(this, _arSceneSetup.ScenePose);

            _portalPlacedAudio.transform.position = pose.position;
            _portalPlacedAudio.transform.rotation = pose.rotation;
            _portalPlacedAudio.Play();

            // The hum that played while aiming stops once the portal is placed.
            _portalHumAudio.Stop();
        }
        
        private void RemovePositionPreview()
        {
            // Unity's bool check also treats a destroyed preview as absent. On the host path, the
            // call from ExitPhase after the one in CreatePortalCloudAnchor therefore returns here
            // without disposing again.
            if (!_portalPlacementPreview)
            {
                return;
            }

            _portalPlacementPreview.Dispose();
            _portalPlacementPreview = null;
        }
    }
}
