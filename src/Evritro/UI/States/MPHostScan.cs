/*
 * Host surface-scanning step. Entering subscribes to the next-state event, replays the info panel,
 * raises the onboarding-start event with MultiplayerState.Host and starts the state machine's scan
 * warning timer; exiting undoes the subscription and stops the timer. While the state is active,
 * DoUpdate swaps the scan panel and the point-down prompt as the camera's floor reading changes,
 * and the next-state event moves the host to MpHostPlayspace.
 */
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPHostScan : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private HidableElement _info;
        [SerializeField] private HidableElement _scanPanel;
        [SerializeField] private HidableElement _pointDownPanel;
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [Header("Listen to Events")][SerializeField] private GameEvent _onNextState;
        [Header("Raise Events")][SerializeField] private GameEventMultiPlayerState _onboardingStart;
        
        
        /// <summary>
        /// The panels are updated only when the floor reading differs from this stored value.
        /// </summary>
        private bool _isCameraPointingAtFloor;

        /// <summary>
        /// Unsubscribes here as well as in ExitState, so a destroyed state is not left registered
        /// on the event.
        /// </summary>
        private void OnDestroy()
        {
            _onNextState.RemoveAction(this, OnStartPortalPlacement);
        }

        public override void Init(UIStateMachine context)
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            _onNextState.AddAction(this, OnStartPortalPlacement);
            UIAnimations.Show(_rootCanvas);
            _info.HideImmediately();
            // Hiding immediately first means the show starts from hidden each time the state is
            // entered.
            _info.Show(false);
            _onboardingStart.Raise(this, MultiplayerState.Host);
            
            UIStateMachine.Instance.StartScanWarningTimer();
        }

        public override void ExitState(UIStateMachine context)
        {
            _info.Hide();
            _onNextState.RemoveAction(this, OnStartPortalPlacement);
            UIAnimations.HideUp(_rootCanvas);
            UIStateMachine.Instance.StopScanWarningTimer();
        }

        /// <summary>
        /// Any raise of the listened event while the state is active moves on; the sender is not
        /// checked.
        /// </summary>
        private void OnStartPortalPlacement(Object sender)
        {
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostPlayspace);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            HandlePhoneOrientation();
        }

        private void SetCameraPointingAtFloor(bool value)
        {
            _isCameraPointingAtFloor = value;
            if (_isCameraPointingAtFloor)
            {
                _scanPanel.Show(true);
                _pointDownPanel.Hide();
            }
            else
            {
                _scanPanel.Hide();
                _pointDownPanel.Show(true);
            }
        }

        private void HandlePhoneOrientation()
        {
            var isCameraPointingAtFloor = _arSceneSetup.ArManager.IsCameraPointingAtFloor();
            if (_isCameraPointingAtFloor != isCameraPointingAtFloor)
            {
                SetCameraPointingAtFloor(isCameraPointingAtFloor);
            }
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
