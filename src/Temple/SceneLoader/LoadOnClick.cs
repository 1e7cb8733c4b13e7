/*
 * Forwards a UI pointer click to a SceneLoader asset with the configured load tag. It drops the
 * click if it comes too soon after pointer down or if another load is already running.
 */
using Temple.SceneLoader;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Temple.SceneLoader
{
    public class LoadOnClick : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        [SerializeField] private float _ignoreClickTime = 0.05f;
        [SerializeField]
        private SceneLoader _loadOnClick;
        [Tooltip("Set a tag that can be retrieved with SceneLoader.LoadTag")]
        [SerializeField]
        private string _loadTag;
        /// <summary>
        /// For example, pointer down at 10.00 s and a click at 10.03 s gives 0.03 &lt; 0.05, so the
        /// click is dropped.
        /// </summary>
        private float _pointerDownTime;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
                return;

            // Wait for _ignoreClickTime seconds after pointerDown.
            // This is to ignore clicks when camera was dragged.
            if (_ignoreClickTime > 0 && Time.time - _pointerDownTime < _ignoreClickTime)
                return;

            // Checking the static busy flag first means a click during any load is dropped without
            // LoadScenes' error log.
            if (_loadOnClick && !SceneLoader.IsLoadingInProgress)
                _loadOnClick.LoadScenes(false, _loadTag);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerDownTime = Time.time;
        }

    }
}
