/*
 * Guides portal placement in single player. While this state is current, each frame it reads
 * whether the AR camera points at the floor and, only when that reading changes, swaps between the
 * positioning panel and the point-down prompt. While the camera points at the floor it also
 * queries the lower-plane reticle hit. A pose event moves the UI on to PlayState, and GoBack
 * resets networking and returns to mode selection.
 */
using DG.Tweening;
using Evritro.AR;
using Evritro.GameEvents;
using Evritro.Networking;
using Evritro.UI;
using Temple.UI;
using UnityEngine;
using VelviBex.UI;

namespace Evritro.UI.States
{
    public class PlayspaceState : UIState
    {
        [SerializeField]
        private CanvasGroup _rootCanvas = null;
        [SerializeField]
        private HidableElement _positionPanel = null;
        [SerializeField]
        private HidableElement _pointDownPanel = null;
        [SerializeField]
        private HidableElement _tapToPlaceText = null;

        [SerializeField]
        private ARSceneSetup _arSceneSetup = null;

        [Header("Listen to Events")]
        [SerializeField]
        private GameEventPose _onNextState = null;

        /// <summary>
        /// Last applied floor reading; it starts true and is compared each frame, so the panels are
        /// toggled only on a change.
        /// </summary>
        private bool _isCameraPointingAtFloor = true;

        private void OnDestroy()
        {
            // The handler is also removed here for the case where the object is destroyed while
            // the state is entered and ExitState never ran.
            _onNextState.RemoveAction(this, OnNextState);
        }

        public override void Init(UIStateMachine context)
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            _onNextState.AddAction(this, OnNextState);

            UIAnimations.Show(_rootCanvas);

            // Both panels are hidden at once, then SetCameraPointingAtFloor is called directly
            // instead of through HandlePhoneOrientation, so one panel is shown even when the
            // reading matches the stored true.
            _positionPanel.HideImmediately();
            _pointDownPanel.HideImmediately();

            SetCameraPointingAtFloor(_arSceneSetup.ArManager.IsCameraPointingAtFloor());
        }

        public override void ExitState(UIStateMachine context)
        {
            _onNextState.RemoveAction(this, OnNextState);

            UIAnimations.HideUp(_rootCanvas);
        }

        private void OnNextState(Object sender, Pose pose)
        {
            // The placed pose carried by the event is not used here; the event only triggers the
            // switch to PlayState.
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.PlayState);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            HandlePhoneOrientation();

            HandleTapToPlaceVisibility();
        }

        private void HandleTapToPlaceVisibility()
        {
            if (!_isCameraPointingAtFloor)
            {
                return;
            }

            // The hit result is discarded; the call is made only while the camera points at the
            // floor.
            _arSceneSetup.ArManager.LowerPlaneReticleHit(out Pose _);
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
                _positionPanel.Show(true);
                _pointDownPanel.Hide();
            }
            else
            {
                _positionPanel.Hide();
                _pointDownPanel.Show(true);
            }
        }

        public void GoBack()
        {
            // Networking is reset before the transition to mode selection, the same order as
            // ScanState.GoBack.
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
