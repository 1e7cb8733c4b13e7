/*
 * Lets the player pick Public or Private multiplayer. Each choice logs its analytics event, stores
 * the connection type in EvritroNetworkManager and moves to host-or-join, where JoinMode and the
 * host lobby read that type. GoBack resets networking and returns to the single-or-multiplayer
 * choice.
 */
using Evritro.Analytics;
using Evritro.Networking;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPPublicOrPrivateState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
        }

        public override void ExitState(UIStateMachine context)
        {
            _rootCanvas.interactable = false;
            _rootCanvas.alpha = 0;
            _rootCanvas.gameObject.SetActive(false);
        }

        public override void DoUpdate(UIStateMachine context)
        {
            base.DoUpdate(context);
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void PublicMode()
        {
            FireBaseManager.Instance.TriggerEvent("MP_PUBLIC_SELECTED");
            // Set here and read later by JoinMode and the host lobby to choose between the public
            // and private paths.
            EvritroNetworkManager.Instance.SetConnectionType(EvritroNetworkManager.NetworkConnectionType.Public);
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
        }

        public void PrivateMode()
        {
            FireBaseManager.Instance.TriggerEvent("MP_PRIVATE_SELECTED");
            EvritroNetworkManager.Instance.SetConnectionType(EvritroNetworkManager.NetworkConnectionType.Private);
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
