/*
 * First client scanning step. On entry it shows the screen, announces a client onboarding start
 * and starts the scan warning timer. Each update then swaps between a scan panel and a point-down
 * panel as the AR camera tilts toward or away from the floor. The next-state event, heard only
 * while this state is entered, moves on to the second scan step, and GoBack resets networking and
 * returns to mode selection.
 */
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPClientScan1 : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;
        [SerializeField] private HidableElement _info = default;
        [SerializeField] private HidableElement _scanPanel = default;
        [SerializeField] private HidableElement _pointDownPanel = default;
        [SerializeField] private ARSceneSetup _arSceneSetup = default;

        [Header("Listen to Events")]
        [SerializeField] private GameEvent _onNextState = default;

        [Header("Raise Events")]
        [SerializeField] private GameEventMultiPlayerState _onboardingStart = default;

        /// <summary>
        /// Not reset on entry, so it keeps the last value seen. Because it starts false, a camera
        /// that is not pointing at the floor at first toggles neither panel until the reading
        /// changes.
        /// </summary>
        private bool _isCameraPointingAtFloor = false;
			
        private void OnDestroy()
        {
            // Also removed here in case the object is destroyed while the state is still entered.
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
            _info.Show(false);

            _onboardingStart.Raise(this, MultiplayerState.Client);

            // Started on entry and stopped in ExitState, so the warning timer covers only this
            // step.
            UIStateMachine.Instance.StartScanWarningTimer();
        }

        public override void ExitState(UIStateMachine context)
        {
            _info.Hide();

            _onNextState.RemoveAction(this, OnStartPortalPlacement);

            UIAnimations.HideUp(_rootCanvas);
            UIStateMachine.Instance.StopScanWarningTimer();
        }

        private void OnStartPortalPlacement(Object sender)
        {
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpClientScan2);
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
            bool isCameraPointingAtFloor = _arSceneSetup.ArManager.IsCameraPointingAtFloor();
            // Panels are changed only when the reading flips, not on every update.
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
