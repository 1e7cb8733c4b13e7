using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    /// <summary>
    /// Multiplayer placement. The host places the portal at its hosted anchor; a client first
    /// resolves the host's anchor and places the portal there. Each player then bumps, and the
    /// phase ends when the host reports every player synced.
    /// </summary>
    public class SyncAnchorPhase : MonoBehaviour, IGamePhase
    {
        [Header("Listen to Events")] [SerializeField]
        private GameEventBool _onCloudAnchorResolved;
        [SerializeField] private GameEvent _onAllPlayersSynced;

        [SerializeField] [Header("Raise Events")]
        private GameEvent _clientScanFinished;
        [SerializeField] private GameEvent _cloudAnchorActive;
        [SerializeField] private GameEventPose _portalPositionChosen;

        [SerializeField] [Header("Portal")] private AudioSource _portalHumAudio;

        private ARSceneSetup _arSceneSetup;
        private GamePhaseManager _gamePhaseManager;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _gamePhaseManager = context;
            _arSceneSetup = arSceneSetup;
            gameObject.SetActive(false);
        }

        public void DisposePhase()
        {
            RemoveActions();
        }

        public void EnterPhase(GamePhaseManager context)
        {
            gameObject.SetActive(true);
            _onAllPlayersSynced.AddAction(this, OnAllPlayersSynced);

            if (EvritroNetworkManager.MultiplayerState == MultiplayerState.Host)
            {
                // The host comes here once its anchor is hosted, with the anchor pose already set.
                _cloudAnchorActive.Raise(this);
                PlacePortalEnvironment();
                return;
            }

            // The host's anchor is resolved only once this client has scanned its floor.
            _onCloudAnchorResolved.AddAction(this, OnCloudAnchorResolved);
            _clientScanFinished.Raise(this);
            EvritroNetworkManager.Instance.LocalPlayer.SignalScanFinished();
        }

        public void ExitPhase(GamePhaseManager context)
        {
            gameObject.SetActive(false);
            RemoveActions();
        }

        private void RemoveActions()
        {
            _onCloudAnchorResolved.RemoveAction(this, OnCloudAnchorResolved);
            _onAllPlayersSynced.RemoveAction(this, OnAllPlayersSynced);
        }

        private void OnCloudAnchorResolved(Object sender, bool succeeded)
        {
            // A failed resolve is tried again by HostCommunication until one succeeds.
            if (!succeeded)
            {
                return;
            }

            _onCloudAnchorResolved.RemoveAction(this, OnCloudAnchorResolved);
            _arSceneSetup.SetAnchorPose(_arSceneSetup.ArManager.GetHostedAnchor().transform);
            PlacePortalEnvironment();
        }

        private void PlacePortalEnvironment()
        {
            _arSceneSetup.SpawnPlayer();
            _arSceneSetup.PlacePortal();
            _arSceneSetup.CaveEnvironment.OnPortalWasPlaced();
            _portalPositionChosen.Raise(this, _arSceneSetup.ScenePose);
            _portalHumAudio.Stop();

            // The host counts the bumps and raises the all-synced event after the last one.
            EvritroNetworkManager.Instance.LocalPlayer.SignalBump();
        }

        private void OnAllPlayersSynced(Object sender)
        {
            _gamePhaseManager.TransitionTo<OutsideCavePhase>();
        }
    }
}
