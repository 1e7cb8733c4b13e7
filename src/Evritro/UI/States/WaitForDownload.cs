/*
 * Loading screen shown while AssetBundleManager fetches content. Each frame, while this state is
 * current, it polls the manager's status. Until loading has completed it shows one of two
 * messages, depending on whether a download is running. Once loading has completed it moves to
 * SingleOrMultiState, whether or not the download succeeded.
 */
using Evritro.CMS;
using Temple.UI;
using TMPro;
using UnityEngine;
using VelviBex.UI;

namespace Evritro.UI.States
{
    public class WaitForDownload : UIState
    {
        [SerializeField]
        private TextMeshProUGUI _statusText = null;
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

            // Returns unless this is the machine's current state, so status polling and the
            // transition happen only while this screen is active.
            if (!IsCurrentState())
            {
                return;
            }

            // Once Completed is true, Successful decides only which bundles the later load uses;
            // the next state is SingleOrMultiState either way.
            if (AssetBundleManager.Instance.GetStatus().Completed)
            {
                if (AssetBundleManager.Instance.GetStatus().Successful)
                {
                    //Load with newly downloaded asset bundles
                    UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
                }
                else
                {
                    //Load with existing asset bundles
                    UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.SingleOrMultiState);
                }

            }
            else
            {
                // While Downloading is true the longer update message is shown; otherwise the
                // shorter loading text is shown.
                bool downloading = AssetBundleManager.Instance.GetStatus().Downloading;
                _statusText.text = downloading ? "UPDATING CONTENT ASSETS.\nTHIS MIGHT TAKE A WHILE" : "LOADING ASSETS";
            }
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void ShowMenu()
        {
            _menu.ShowPreMenu();
        }
    }
}
