/*
 * Public join by room code. Entering starts the client and resets the code panel. GameIdEntered
 * locks the keypad and asks EvritroNetworkManager to join, passing OnInvalidGameId as the failure
 * callback. That callback unlocks and clears the keypad and shows the incorrect-room message,
 * which the next keypad press hides again.
 */
using Evritro.Networking;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPJoinPublicMenuState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas;
        [SerializeField] private GameCodePanel _gameCodePanel;
        [SerializeField] private HidableElement _incorrectRoomMessage;

        public override void Init(UIStateMachine context)
        {
        }

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1;
            
            _gameCodePanel.KeysEnabled = true;
            _gameCodePanel.ClearCode();
            _incorrectRoomMessage.HideImmediately();
            
            EvritroNetworkManager.Instance.InitializeClient();
        }

        public override void ExitState(UIStateMachine context)
        {
            _rootCanvas.interactable = false;
            _rootCanvas.alpha = 0;
            _rootCanvas.gameObject.SetActive(false);
        }

        public void GameIdEntered(string code)
        {
            // Keys stay locked while the join is pending; within this state, only OnInvalidGameId
            // or a fresh entry unlocks them.
            _gameCodePanel.KeysEnabled = false;
            EvritroNetworkManager.Instance.JoinPublicGame(code, OnInvalidGameId);
        }

        public void OnKeypadPressed()
        {
            _incorrectRoomMessage.Hide();
        }

        private void OnInvalidGameId()
        {
            _gameCodePanel.KeysEnabled = true;
            _gameCodePanel.ClearCode();
            _incorrectRoomMessage.Show(false);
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
            // The connection type is detected again after the reset, before returning to
            // host-or-join.
            EvritroNetworkManager.Instance.DetectConnectionType();
            UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpHostOrJoinState);
        }
    }
}
