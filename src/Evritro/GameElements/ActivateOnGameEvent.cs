/*
 * Shows or hides a GameObject when a GameEvent is raised, optionally after a delay. In Activate
 * mode the target starts hidden in Awake so the event reveals it. In Deactivate mode it is left as
 * is until the event hides it.
 */
using Temple.GameEvents;
using Temple.System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Evritro.GameElements
{
    public class ActivateOnGameEvent : MonoBehaviour
    {
        private enum ActivationType
        {
            Activate,
            Deactivate
        }
        
        [FormerlySerializedAs("_onUnlock")] [Header("Event")] [SerializeField] private GameEvent _onActivate;
        [Header("Activate")]
        [SerializeField]private ActivationType _activationType;
        [SerializeField, Tooltip("Leave empty to use attached GameObject")]private GameObject _activateObject;
        [SerializeField] private float _activationDelay = 0f;

        private void Awake()
        {
            if (!_activateObject)
            {
                _activateObject = this.gameObject;
            }

            if (_activationType == ActivationType.Activate)
            {
                _activateObject.SetActive(false);
            }
            
            // The subscription lasts from Awake until OnDestroy, so the event still arrives while
            // this GameObject is inactive.
            _onActivate.AddAction(this, OnActivate);
        }

        private void OnDestroy()
        {
            _onActivate.RemoveAction(this, OnActivate);
        }

        private void OnActivate(UnityEngine.Object sender)
        {
            // A zero or negative delay switches the object immediately.
            if (_activationDelay > 0)
            {
                AsyncRunner.Delay(ActivateObject, _activationDelay);
            }
            else
            {
                ActivateObject();
            }
        }

        private void ActivateObject()
        {
            _activateObject.SetActive(_activationType == ActivationType.Activate);
        }
    }
}
