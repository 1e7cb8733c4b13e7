/*
 * Menu state that offers hosting or joining. Entering shows the canvas with the wifi message
 * hidden, and each button handler logs an analytics event before moving the UI state machine on.
 * Joining picks either the public code-entry menu or the private game list, based on the
 * connection type already set in EvritroNetworkManager. GoBack resets networking and returns to
 * the single-or-multiplayer choice.
 */
using Evritro.Analytics;
using Evritro.Networking;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPHostOrJoinState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private GameObject _wifiMessage;

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
            // The wifi message starts hidden on every entry, and nothing in this state shows it.
            _wifiMessage.SetActive(false);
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

        public void HostMode()
        {
            FireBaseManager.Instance.TriggerEvent("MP_HOST_SELECTED");
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostLobbyState);
        }

        public void JoinMode()
        {
            FireBaseManager.Instance.TriggerEvent("MP_JOIN_SELECTED");
            // Only Public is tested, so any other connection type leads to the private join menu.
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkManager.NetworkConnectionType.Public)
            {
                UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpJoinPublicMenuState);
            }
            else
            {
                UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpJoinPrivateMenuState);
            }
        }

        public void GoBack()
        {
            EvritroNetworkManager.Instance.Reset();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
        }
    }
}
