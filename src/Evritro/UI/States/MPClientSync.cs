/*
 * Client sync screen. It shows its canvas and sync panel, waits for the next-state event and then
 * moves to the play state, removing its listener on exit. GoBack resets networking and returns to
 * mode selection.
 */
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPClientSync : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;
        [SerializeField] private HidableElement _syncPanel = default;

        [Header("Listen to Events")]
        [SerializeField] private GameEvent _onNextState = default;

        public override void Init(UIStateMachine context)
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);
            _syncPanel.Show(true);
            // Subscribed on entry and removed in ExitState, so the event only advances this screen
            // while it is entered.
            _onNextState.AddAction(this, OnStartNextPhase);
        }

        private void OnStartNextPhase(Object sender)
        {
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.PlayState);
        }

        public override void ExitState(UIStateMachine context)
        {
            _onNextState.RemoveAction(this, OnStartNextPhase);
            UIAnimations.HideUp(_rootCanvas);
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
