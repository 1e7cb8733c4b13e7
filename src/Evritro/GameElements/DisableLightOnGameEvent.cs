/*
 * Fades the Light on this GameObject to zero intensity when a GameEvent fires, optionally after a
 * delay, and then deactivates that GameObject.
 */
using DG.Tweening;
using Temple.System;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    public class DisableLightOnGameEvent : MonoBehaviour
    {
        [Header("Event")] [SerializeField] private GameEvent _onActivate;

        [Header("Activate")] [SerializeField] private float _delay;

        [SerializeField] private float _duration;

        private Light _light;

        private void Awake()
        {
            _light = GetComponent<Light>();
            _onActivate.AddAction(this, OnActivate);
        }

        private void OnDestroy()
        {
            _onActivate.RemoveAction(this, OnActivate);
        }

        private void OnActivate(Object sender)
        {
            // A delay of zero or less skips AsyncRunner and starts the fade at once, within the
            // event call itself.
            if(_delay > 0)
            {
                AsyncRunner.Delay(ActivateObject, _delay);
                return;
            }

            ActivateObject();
        }

        private void ActivateObject()
        {
            // The GameObject is deactivated only when the intensity tween completes, so if the
            // tween is killed the object stays active.
            _light.DOIntensity(0, _duration).OnComplete(() => { _light.gameObject.SetActive(false); });
        }
    }
}
