/*
 * Client lobby screen. While the screen is active, each update copies the network game id into the
 * room label and the player count into the player label. GoBack leaves the session and returns to
 * the private or public join menu, according to the connection type.
 */
using Evritro.Networking;
using TMPro;
using UnityEngine;

namespace Evritro.UI.States
{
    public class MPClientLobbyState : UIState
    {
        [SerializeField] private CanvasGroup _rootCanvas = default;
        [SerializeField] private TextMeshProUGUI _playerText = default;
        [SerializeField] private TextMeshProUGUI _roomId = default;

        public override void EnterState(UIStateMachine context)
        {
            _rootCanvas.gameObject.SetActive(true);
            _rootCanvas.interactable = true;
            _rootCanvas.alpha = 1f;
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

            string gameId = EvritroNetworkManager.Instance.GetGameId();
            // The label keeps its last text until a game id exists.
            if (gameId != null)
            {
                _roomId.text = gameId;
            }

            // The count is shown only once a local player exists. The player label is optional and
            // is skipped when not assigned.
            if (EvritroNetworkManager.Instance.LocalPlayer != null)
            {
                int playersCount = EvritroNetworkManager.Instance.LocalHost.PlayersCount;
                if (_playerText != null)
                {
                    _playerText.text = playersCount.ToString();
                }
            }
        }

        public override void DoLateUpdate(UIStateMachine context)
        {
            base.DoLateUpdate(context);
        }

        public void GoBack()
        {
            // The session is reset before the menu is chosen.
            EvritroNetworkManager.Instance.Reset();

            // This is read after Reset, so the menu follows the connection type as it stands once
            // the session has been reset.
            if (EvritroNetworkManager.Instance.ConnectionType == EvritroNetworkManager.NetworkConnectionType.Private)
            {
                UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpJoinPrivateMenuState);
            }
            else
            {
                UIStateMachine.Instance.TransitionToState(UIStateMachine.Instance.MpJoinPublicMenuState);
            }
        }
    }
}
