/*
 * Host step that guides cloud-anchor syncing through two events. Entering shows the look-at-cube
 * panel and subscribes; the anchor-active event swaps that panel for the hold-still panel, and the
 * synced event hides both and moves the state machine to PlayState. Exiting hides the panels and
 * unsubscribes, so events raised after leaving are not handled here.
 */
using Evritro.AR;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Serialization;

namespace Evritro.UI.States
{
    public class MPHostSync2 : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        /// <summary>
        /// FormerlySerializedAs keeps the panel reference that was saved under the old field name
        /// when the asset loads.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_infoPanel")]
        private HidableElement _lookAtCubePanel;
        [SerializeField] private HidableElement _holdStillPanel;
        [Header("Listen to Events")][SerializeField] private GameEvent _onCloudAnchorActive;
        [SerializeField] private GameEvent _onCloudAnchorSynced;

        public override void Init(UIStateMachine context)
        {
            // Both panels start hidden at Init, so entry shows only the look-at-cube panel.
            _lookAtCubePanel.HideImmediately();
            _holdStillPanel.HideImmediately();
        }

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);
            _lookAtCubePanel.Show(true);
            
            _onCloudAnchorActive.AddAction(this, OnCloudAnchorActive);
            _onCloudAnchorSynced.AddAction(this, OnCloudAnchorSynced);
        }

        public override void ExitState(UIStateMachine context)
        {
            _lookAtCubePanel.Hide();
            _holdStillPanel.Hide();
            UIAnimations.HideUp(_rootCanvas);
            
            _onCloudAnchorActive.RemoveAction(this, OnCloudAnchorActive);
            _onCloudAnchorSynced.RemoveAction(this, OnCloudAnchorSynced);
        }

        private void OnCloudAnchorActive(Object obj)
        {
            _lookAtCubePanel.Hide();
            _holdStillPanel.Show(true);
        }

        private void OnCloudAnchorSynced(Object obj)
        {
            _lookAtCubePanel.Hide();
            _holdStillPanel.Hide();

            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.PlayState);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
