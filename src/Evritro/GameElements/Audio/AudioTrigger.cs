/*
 * Plays and stops the sibling AudioSource when two optional game events fire, with an optional
 * volume fade. Awake subscribes OnPlay and OnStop to whichever events are assigned, and OnDestroy
 * removes those same subscriptions. Each handler first cancels any tween running on the source. A
 * positive fade duration turns play into a fade-in from silence, and turns stop into a fade-out
 * that stops the source when the fade completes.
 */
using System;
using DG.Tweening;
using Evritro.Audio;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Serialization;

namespace Evritro.GameElements.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioTrigger : MonoBehaviour
    {
        [SerializeField]
        [Header("Listen to Events")]
        [FormerlySerializedAs("_startLoop")]
        private GameEvent _play;

        [FormerlySerializedAs("_stopLoop")]
        [SerializeField]
        private GameEvent _stop;
        
        /// <summary>
        /// A value of zero or less turns fading off: play starts at whatever volume the source
        /// already has, and stop takes effect at once.
        /// </summary>
        [SerializeField]
        private float _fadeDuration;

        private void Awake () {
            if (_play)
            {
                _play.AddAction (this, OnPlay);
            }
            if (_stop)
            {
                _stop.AddAction (this, OnStop);
            }
        }
        
        private void OnDestroy () {
            if (_play)
            {
                _play.RemoveAction (this, OnPlay);
            }
            if (_stop)
            {
                _stop.RemoveAction (this, OnStop);
            }
        }
        
        private void OnPlay (UnityEngine.Object sender) {
            var audioSource = GetComponent<AudioSource> ();
            // A fade still running is killed, so two fades never fight over the volume and a
            // fade-out cannot stop the new playback.
            audioSource.DOKill ();
            audioSource.Play ();
            if (_fadeDuration > 0f)
            {
                // The volume is set to zero first, so the fade always climbs from silence to full
                // volume 1, whatever level a killed fade left behind.
                audioSource.volume = 0f;
                audioSource.DOFade (1f, _fadeDuration);
            }
        }
        
        private void OnStop (UnityEngine.Object sender) {
            var audioSource = GetComponent<AudioSource> ();
            audioSource.DOKill ();
            if (_fadeDuration > 0f)
            {
                // The source keeps playing while it fades out, and stops only once the volume
                // reaches zero.
                audioSource.DOFade (0f, _fadeDuration).OnComplete (() => audioSource.Stop ());
            }
            else
            {
                audioSource.Stop ();
            }
        }
    }
}
