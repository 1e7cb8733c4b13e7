/*
 * Switches a label between loading and downloading text as the downloading event reports true or
 * false. It starts from the loading text, subscribes in Start and unsubscribes when destroyed.
 */
using Temple.GameEvents;
using TMPro;
using UnityEngine;

namespace Evritro.UI.States
{
    public class LoadingLabel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _label = default;
        [SerializeField] private string _loadingText = "Loading";
        [SerializeField] private string _downloadingText = "Downloading";
        [SerializeField] private GameEventBool _onDownloading = default;

        private void Start()
        {
            _label.text = _loadingText;
            _onDownloading.AddAction(this, OnDownloading, true);
        }

        private void OnDestroy()
        {
            _onDownloading.RemoveAction(this, OnDownloading);
        }

        private void OnDownloading (Object sender, bool isDownloading)
        {
            _label.text = isDownloading ? _downloadingText : _loadingText;
        }
    }
}
