using Evritro.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evritro.UI
{
    /// <summary>
    /// One row of the LAN game list. It starts inactive, since the join menu treats an active slot
    /// as in use; Init shows a found game's code and activates it, and a click joins that game.
    /// </summary>
    public class MultiplayerGameSlot : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TMP_Text _gameIdText;

        public MultiplayerSessionInfo Info { get; private set; }

        private void Awake()
        {
            if (Info == null)
            {
                gameObject.SetActive(false);
            }
        }

        public void Init(MultiplayerSessionInfo info)
        {
            Info = info;
            _gameIdText.text = info.gameId;
            gameObject.SetActive(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            UIStateMachine.Instance.MpJoinPrivateMenuState.GameSelected(Info);
        }
    }
}
