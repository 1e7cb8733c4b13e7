/*
 * Raises a GameEvent on pointer click, but drops clicks that arrive less than _ignoreClickTime
 * seconds after the pointer went down.
 */
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Temple.UI
{
    public class RaiseOnClick : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        [SerializeField] private GameEvent _raiseOnClick;

        /// <summary>
        /// A value of zero or less turns off the time filter.
        /// </summary>
        [SerializeField] private float _ignoreClickTime = 0.05f;

        private float _pointerDownTime;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
                return;

            // Wait for _ignoreClickTime seconds after pointerDown.
            // This is to ignore clicks when camera was dragged.
            if (_ignoreClickTime > 0 && Time.time - _pointerDownTime < _ignoreClickTime)
                return;

            // Nothing is raised when no event is assigned.
            if (_raiseOnClick)
                _raiseOnClick.Raise(this);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerDownTime = Time.time;
        }

    }
}
