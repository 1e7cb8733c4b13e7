/*
 * Plays the shared UI tap sound through UIStateMachine on each pointer press on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evritro.UI
{
    public class UITapSound : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            UIStateMachine.Instance.PlayTapSound();
        }
    }
}
