using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evritro.UI
{
    /// <summary>
    /// The keypad for a public game code. Every key press is reported to the join screen, and a
    /// complete six-digit code is handed to it to join.
    /// </summary>
    public class GameCodePanel : MonoBehaviour
    {
        private const int CodeLength = 6;

        [SerializeField] [Tooltip("The digit keys, 0 to 9 in order")]
        private Button[] _digitKeys;
        [SerializeField] private TMP_Text _codeText;

        private string _code = string.Empty;

        public bool KeysEnabled
        {
            set
            {
                foreach (var key in _digitKeys)
                {
                    key.interactable = value;
                }
            }
        }

        private void Awake()
        {
            for (var i = 0; i < _digitKeys.Length; i++)
            {
                var digit = i;
                _digitKeys[i].onClick.AddListener(() => OnDigitPressed(digit));
            }
        }

        public void ClearCode()
        {
            _code = string.Empty;
            _codeText.text = _code;
        }

        private void OnDigitPressed(int digit)
        {
            var joinScreen = UIStateMachine.Instance.MpJoinPublicMenuState;
            joinScreen.OnKeypadPressed();

            _code += digit;
            _codeText.text = _code;

            // The join screen locks the keys while it tries the code.
            if (_code.Length == CodeLength)
            {
                joinScreen.GameIdEntered(_code);
            }
        }
    }
}
