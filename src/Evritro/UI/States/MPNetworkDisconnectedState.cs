/*
 * Screen shown after the network drops. Entering shows the canvas and resets
 * EvritroNetworkManager, and TryAgain reloads through SceneReloader.Instance instead of moving to
 * another UI state.
 */
using Evritro.Device;
using Evritro.Networking;
using Temple.SceneLoader;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPNetworkDisconnectedState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private SceneLoader _reload;

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
        
            // Reset runs on entry, so networking is already torn down while this screen is
            // visible.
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
            SceneReloader.Instance.Reload(string.Empty);
        }
    }
}
