/*
 * Host step for placing the play space. Each frame it reads whether the AR camera points at the
 * floor and swaps between the position panel and a point-down prompt. It also shows a tap-to-place
 * hint while the lower reticle hits a plane. OnPositionClicked accepts the placement only when the
 * plane reticle hits, then raises the position event and moves on to MpHostSync1.
 */
using Evritro.AR;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPHostPlayspace : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private HidableElement _positionPanel;
        [SerializeField] private HidableElement _pointDownPanel;
        [SerializeField] private HidableElement _tapToPlaceText;
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [Header("Raise Events")][SerializeField] private GameEvent _raisePositionClicked;

        /// <summary>
        /// The last orientation applied to the panels; HandlePhoneOrientation compares each reading
        /// against it, so the panels change only when the reading flips.
        /// </summary>
        private bool _isCameraPointingAtFloor;

        public override void Init(UIStateMachine context)
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);
            
            _positionPanel.HideImmediately();
            _pointDownPanel.HideImmediately();
            
            // Applied unconditionally on entry, because the change check in DoUpdate would skip a
            // reading that equals the value left from a previous visit.
            SetCameraPointingAtFloor(_arSceneSetup.ArManager.IsCameraPointingAtFloor());
        }

        public override void ExitState(UIStateMachine context)
        {
            UIAnimations.HideUp(_rootCanvas);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            HandlePhoneOrientation();
            HandleTapToPlaceVisibility();
        }

        public void OnPositionClicked()
        {
            Pose hitPose;
            var gotHit = _arSceneSetup.ArManager.PlaneReticleHit(out hitPose);
            // Without a reticle hit the tap is ignored and the state stays where it is.
            if (!gotHit)
            {
                return;
            }
            
            _positionPanel.Hide();
            _pointDownPanel.Hide();

            _raisePositionClicked.Raise(this);
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostSync1);
        }

        private void HandleTapToPlaceVisibility()
        {
            // While the camera is not pointing at the floor, the hint keeps whatever visibility it
            // last had.
            if (!_isCameraPointingAtFloor)
            {
                return;
            }

            Pose hitPose;
            var hit = _arSceneSetup.ArManager.LowerPlaneReticleHit(out hitPose);
            if (hit)
            {
                _tapToPlaceText.Show(false);
            }
            else
            {
                _tapToPlaceText.Hide();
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
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
