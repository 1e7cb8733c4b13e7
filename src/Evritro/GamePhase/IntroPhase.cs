/*
 * Starts UI onboarding when the phase is entered and waits for the MultiplayerState chosen there.
 * When that state arrives, it is stored on EvritroNetworkManager and the game moves to
 * ScanEnvironmentPhase. The object and the handler are active only between EnterPhase and
 * ExitPhase.
 */
using System;
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    public class IntroPhase : MonoBehaviour, IGamePhase
    {
        [SerializeField] [Header("Listen to Events")]
        private GameEventMultiPlayerState _onStopPhase;
                        
        private GamePhaseManager _gamePhaseManager;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _gamePhaseManager = context;
            gameObject.SetActive(false);
        }

        public void EnterPhase(GamePhaseManager context)
        {
            gameObject.SetActive(true);
            // A state raised outside this phase is not handled here.
            _onStopPhase.AddAction(this, OnStartOnboarding, false);
            Evritro.UI.UIStateMachine.Instance.StartOnboarding();
        }
               
        public void ExitPhase(GamePhaseManager context)
        {
            gameObject.SetActive(false);
            _onStopPhase.RemoveAction(this, OnStartOnboarding);
        }

        public void DisposePhase()
        {
            _onStopPhase.RemoveAction(this, OnStartOnboarding);
        }

        private void OnStartOnboarding(UnityEngine.Object sender, MultiplayerState mpState)
        {
            // This must be set before the transition, because ScanEnvironmentPhase.EnterPhase
            // reads EvritroNetworkManager.MultiplayerState.
            EvritroNetworkManager.MultiplayerState = mpState;
            _gamePhaseManager.TransitionTo<ScanEnvironmentPhase>();
        }
    }
}
