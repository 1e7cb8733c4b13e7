/*
 * Screen for when no network is available. Entering shows the canvas and resets
 * EvritroNetworkManager, and TryAgain returns to the host-or-join menu without reloading anything.
 */
using Evritro.Networking;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPNoNetworkState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
            
            EvritroNetworkManager.Instance.Reset();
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

        public void TryAgain()
        {
            // No connectivity check happens here; the host-or-join menu is simply entered again.
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
        }
    }
}
