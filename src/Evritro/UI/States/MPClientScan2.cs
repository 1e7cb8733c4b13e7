/*
 * Second client scanning step. On entry it shows the screen with the scan panel reset and
 * revealed, and it listens for a bool next-state event that moves on to the sync step. Each update
 * swaps between the scan and point-down panels as the AR camera turns toward or away from the
 * floor. Leaving hides both panels and stops listening, and GoBack resets networking and returns
 * to mode selection.
 */
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPClientScan2 : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;
        [SerializeField] private HidableElement _scanPanel = default;
        [SerializeField] private HidableElement _pointDownPanel = default;
        [SerializeField] private ARSceneSetup _arSceneSetup = default;

        [Header("Listen to Events")]
        [SerializeField] private GameEventBool _onNextState = default;
        
        [Header("Raise Events")]
        [SerializeField] private GameEventMultiPlayerState _onboardingStart = default;

        /// <summary>
        /// Not reset on entry, so the panels switch only when the floor reading differs from the
        /// last value seen.
        /// </summary>
        private bool _isCameraPointingAtFloor = false;

        public override void Init(UIStateMachine context)
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);

            // Hiding at once and then showing restarts the scan panel from hidden on every entry.
            _scanPanel.HideImmediately();
            _scanPanel.Show(false);
            
            _onNextState.AddAction(this, OnStartNextPhase, false);
        }

        public override void ExitState(UIStateMachine context)
        {
            _scanPanel.Hide();
            _pointDownPanel.Hide();
            _onNextState.RemoveAction(this, OnStartNextPhase);

            UIAnimations.HideUp(_rootCanvas);
        }

        private void OnStartNextPhase(Object sender, bool succeeded)
        {
            // The flag is not checked, so any raise of the event moves on to the sync step.
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpClientSync);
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
            // Polled on each update; the panels change only when the reading flips.
            bool isCameraPointingAtFloor = _arSceneSetup.ArManager.IsCameraPointingAtFloor();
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
