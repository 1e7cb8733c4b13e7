/*
 * Host step that shows the server-access panel and waits for a bool game event. It subscribes on
 * entry and unsubscribes on exit or destruction, and when the event fires the state machine moves
 * to MpHostSync2.
 */
using Evritro.AR;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPHostSync1 : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private HidableElement _serverAccessPanel;
        [SerializeField, Header("Listen to Events")] private GameEventBool _onNextState;

        private void OnDestroy()
        {
            _onNextState.RemoveAction(this, OnNextState);
        }

        public override void Init(UIStateMachine context)
        {
            // Hidden once at Init, so the first entry shows it from a hidden start.
            _serverAccessPanel.HideImmediately();
        }

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);
            _serverAccessPanel.Show(true);
            _onNextState.AddAction(this, OnNextState);
        }

        public override void ExitState(UIStateMachine context)
        {
            _onNextState.RemoveAction(this, OnNextState);
            UIAnimations.HideUp(_rootCanvas);
        }

        /// <summary>
        /// The succeeded flag is not read, so true and false both lead to MpHostSync2.
        /// </summary>
        private void OnNextState(Object sender, bool succeeded)
        {
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostSync2);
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
