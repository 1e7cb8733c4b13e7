/*
 * Runs the phase before the player enters the cave. EnterPhase fades the AR camera material to
 * white. While the phase is active, Update compares the player's position with the scene anchor
 * each frame and starts the portal's trigger move sequence once the player comes within
 * _triggerRadius. A first-client-entered-cave event starts the cave glitch and switches the outer
 * portal's dimensions. A stop event carrying true moves the game to InsideCavePhase. Both handlers
 * are subscribed only between EnterPhase and ExitPhase.
 */
using DG.Tweening;
using ExtensionMethods;
using Evritro.AR;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GamePhase
{
    public class OutsideCavePhase : MonoBehaviour, IGamePhase
    {
        private enum Stage
        {
            WaitingForTrigger,
            EnteredTrigger,
            EnteredPortal
        }

        [SerializeField] [Header("Listen to Events")]
        private GameEventBool _onStopPhase;

        [SerializeField] private GameEventInt _onFirstClientEnteredCave;
        
        private ARSceneSetup _arSceneSetup;
        /// <summary>
        /// Starts as WaitingForTrigger, the enum's default, and is not reset in this class. The
        /// trigger sequence therefore starts at most once per component, even if the phase is
        /// entered again.
        /// </summary>
        private Stage _currentStage;
        private bool _active;

        /// <summary>
        /// Distance threshold in world units; a projected distance below this value fires the
        /// trigger.
        /// </summary>
        [SerializeField] [Header("Settings")] private float _triggerRadius = 0.3f;
        private GamePhaseManager _gamePhaseManager;

        public void InitializePhase(GamePhaseManager context, ARSceneSetup arSceneSetup)
        {
            _gamePhaseManager = context;
            _arSceneSetup = arSceneSetup;
            gameObject.SetActive(false);
        }

        public void DisposePhase()
        {
            _onStopPhase.RemoveAction(this, OnPlayerSwitchedDimension);
        }

        public void EnterPhase(GamePhaseManager context)
        {
            gameObject.SetActive(true);
            _active = true;
            _onStopPhase.AddAction(this, OnPlayerSwitchedDimension, false);
            _onFirstClientEnteredCave.AddAction(this, OnFirstClientEnteredCave, false);

            Material camMat  = _arSceneSetup.ArManager.GetCameraMaterial();
            if (camMat)
            {
                camMat.DOColor(Color.white, 1);
            }
        }
        
        public void ExitPhase(GamePhaseManager context)
        {
            gameObject.SetActive(false);
            _active = false;
            _onStopPhase.RemoveAction(this, OnPlayerSwitchedDimension);
            _onFirstClientEnteredCave.RemoveAction(this, OnFirstClientEnteredCave);
        }

        private void OnPlayerSwitchedDimension(Object sender, bool insideDimension)
        {
            // A false value means the player switched out of the dimension, and the phase
            // continues.
            if (!insideDimension)
            {
                return;
            }
            
            _gamePhaseManager.TransitionTo<InsideCavePhase>();
        }

        private void OnFirstClientEnteredCave(Object sender, int playerId)
        {
            _arSceneSetup.CaveEnvironment.StartGlitch();
            _arSceneSetup.CavePortal.OuterPortal.Portal.SwitchDimensions();
        }
        
        private void Update()
        {
            if (!_active)
            {
                return;
            }
            
            // After the trigger has fired, Update does nothing more.
            if (_currentStage != Stage.WaitingForTrigger)
            {
                return;
            }

            Pose anchor = _arSceneSetup.ScenePose;
            // The distance is taken between the XZ_vec2 projections of the player and anchor
            // positions.
            float distance = Vector2.Distance(
                _arSceneSetup.ArPlayer.transform.position.XZ_vec2(),
                anchor.position.XZ_vec2());

            // The comparison is strict. Example: with the default 0.3, a distance of 0.25 fires
            // the trigger, while exactly 0.3 does not.
            if (distance < _triggerRadius)
            {
                _currentStage = Stage.EnteredTrigger;
                _arSceneSetup.CavePortal.StartTriggerMoveSequence();
              
            }
        }
    }
}
