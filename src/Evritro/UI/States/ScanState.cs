/*
 * Shows the floor-scan step of single-player setup. Entering fades in the canvas, restarts the
 * info panel, subscribes to the next-state event and raises the onboarding-start event with
 * SinglePlayer. Each frame it swaps the scan panel and the point-down prompt when the camera's
 * floor reading changes. The next-state event moves on to PlayspaceState, and GoBack resets
 * networking and returns to mode selection.
 */
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.UI;
using Evritro.Analytics;
using Evritro.Networking;
using Temple.GameEvents;
using Temple.UI;
using UnityEngine;
using VelviBex.UI;

namespace Evritro.UI.States
{
    public class ScanState : UIState
    {
        [SerializeField]
        private CanvasGroup _rootCanvas = null;
        [SerializeField]
        private HidableElement _info = null;
        [SerializeField]
        private HidableElement _scanPanel = null;
        [SerializeField]
        private HidableElement _pointDownPanel = null;
        [SerializeField]
        private ARSceneSetup _arSceneSetup = null;

        [SerializeField]
        [Header("Listen to Events")]
        private GameEvent _onNextState = null;

        [SerializeField]
        [Header("Raise Events")]
        private GameEventMultiPlayerState _onboardingStart = null;

        /// <summary>
        /// Starts true and is not reapplied in EnterState, so the panels first change only when the
        /// camera reading turns false.
        /// </summary>
        private bool _isCameraPointingAtFloor = true;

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
            // Hidden immediately first, so the following Show starts from a hidden panel each time
            // the state is entered.
            _info.HideImmediately();
            _info.Show(false);

            // Tells listeners that onboarding has begun in single-player mode.
            _onboardingStart.Raise(this, MultiplayerState.SinglePlayer);
        }

        public override void ExitState(UIStateMachine context)
        {
            _info.Hide();
            // Removed on exit as well as in OnDestroy, so a next-state event raised while another
            // state is current does not trigger this transition.
            _onNextState.RemoveAction(this, OnStartPortalPlacement);

            UIAnimations.HideUp(_rootCanvas);
        }

        private void OnStartPortalPlacement(Object sender)
        {
            // The next-state event carries no data and always leads to PlayspaceState.
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.PlayspaceState);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            HandlePhoneOrientation();
        }

        private void HandlePhoneOrientation()
        {
            bool isCameraPointingAtFloor = _arSceneSetup.ArManager.IsCameraPointingAtFloor();
            if (_isCameraPointingAtFloor != isCameraPointingAtFloor)
            {
                SetCameraPointingAtFloor(isCameraPointingAtFloor);
            }
        }

        private void SetCameraPointingAtFloor(bool value)
        {
            _isCameraPointingAtFloor = value;

            if (_isCameraPointingAtFloor)
            {
                _scanPanel.Show(false);
                _pointDownPanel.Hide();
            }
            else
            {
                _scanPanel.Hide();
                _pointDownPanel.Show(false);
            }
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
