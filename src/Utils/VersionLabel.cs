/*
 * Shows the application version in the TextMeshProUGUI on this object at Start, with the version
 * filled in for {0} in _format.
 */
using UnityEngine;
using TMPro;

namespace Utils
{
    public class VersionLabel : MonoBehaviour
    {
        private TextMeshProUGUI _label;
        [SerializeField] private string _format = "v{0}";
        private void Start()
        {
            _label = GetComponent<TextMeshProUGUI>();
            _label.text = string.Format(_format, Application.version);
        }
    }
}
