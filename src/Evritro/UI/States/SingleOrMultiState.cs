/*
 * Mode-selection screen whose public methods move the state machine to ScanState for single player
 * or to MpHostOrJoinState for multiplayer, and report the choice as a FireBaseManager event.
 */
using Evritro.Analytics;
using Evritro.CMS;
using Evritro.Networking;
using Evritro.UI;
using UnityEngine;
using VelviBex.UI;

namespace Evritro.UI.States
{
    public class SingleOrMultiState : UIState
    {
        [SerializeField]
        private CanvasGroup _rootCanvas = null;
        [SerializeField]
        private MenuScreen _menu = null;

        public override void EnterState(UIStateMachine context)
        {
            UIAnimations.Show(_rootCanvas);
        }

        public override void ExitState(UIStateMachine context)
        {
            UIAnimations.HideDown(_rootCanvas);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void SinglePlayerMode()
        {
            // TransitionToState runs the exit and enter synchronously, so the new state is already
            // current when the analytics event is sent.
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.ScanState);
            FireBaseManager.Instance.TriggerEvent("SINGLE_PLAYER_SELECTED");
        }

        public void MultiplayerMode()
        {
            // The connection type is detected before the host-or-join state is entered.
            EvritroNetworkManager.Instance.DetectConnectionType();

            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
            FireBaseManager.Instance.TriggerEvent("MULTIPLE_PLAYER_SELECTED");
        }

        public void ShowMenu()
        {
            _menu.ShowPreMenu();
        }
    }
}
