/*
 * Reloads the scene with a configured tag when this element is clicked, then records a replay
 * event and stops the AR timer through FireBaseManager.
 */
using Evritro.Analytics;
using Evritro.Device;
using Temple.SceneLoader;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evritro.UI
{
    public class ReloadOnClick : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        [SerializeField] [Tooltip("Set a tag that can be retrieved with SceneLoader.LoadTag")]
        private string _loadTag = default;

        [SerializeField] private float _ignoreClickTime = 0.05f;
        private float _pointerDownTime = 0f;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            // A click that lands less than _ignoreClickTime after its press is dropped. A press at
            // 10.00 followed by a click at 10.03 is ignored, while a click at 10.08 goes through;
            // a value of zero turns the check off.
            if (_ignoreClickTime > 0f && Time.time - _pointerDownTime < _ignoreClickTime)
            {
                return;
            }

            // While a scene load is running, clicks do nothing, so repeated taps cannot start a
            // second reload.
            if (!SceneLoader.IsLoadingInProgress)
            {
                SceneReloader.Instance.Reload(_loadTag);
                FireBaseManager.Instance.TriggerEvent("REPLAY_PRESSED");
                FireBaseManager.Instance.StopARTimerAndSendEvent();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerDownTime = Time.time;
        }
    }
}
