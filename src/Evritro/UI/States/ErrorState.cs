/*
 * Shows the error screen with the message stored on the state machine, or a fallback text when
 * that message is empty. Any network session is torn down on entry, and TryAgain reloads the scene
 * with an empty load tag.
 */
using Evritro.Device;
using Evritro.Networking;
using Temple.SceneLoader;
using TMPro;
using UnityEngine;

namespace Evritro.UI.States
{
    public class ErrorState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;
        [SerializeField] private SceneLoader _reload = default;
        [SerializeField] private TextMeshProUGUI _errorMessage = default;
        [SerializeField] private string _defaultError = "Unknown Error";

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1f;

            // The message is read from the singleton state machine, not from the context argument
            // passed in.
            string msg = UIStateMachine.Instance.ErrorMessage;
            _errorMessage.text = msg.Equals(string.Empty) ? _defaultError : msg;

            // Make sure we are not in a network game.
            EvritroNetworkManager.Instance.Reset();
        }

        public override void ExitState(UIStateMachine context)
        {
            _rootCanvas.interactable = false;
            _rootCanvas.alpha = 0f;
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
            // An empty tag is passed here, unlike ReloadOnClick, which passes its configured tag.
            SceneReloader.Instance.Reload(string.Empty);
        }
    }
}
