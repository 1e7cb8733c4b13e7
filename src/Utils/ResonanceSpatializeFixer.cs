/*
 * Each frame, Update keeps the AudioSource's spatialize flag on only while it plays. It turns the
 * flag off once playback stops and back on as soon as the source is playing.
 */
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// This fixer turns off spatialize to avoid sfx ~1 frame late.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class ResonanceSpatializeFixer : MonoBehaviour
    {
        private AudioSource _audioSource;
        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();
            // Disabling the component stops Update from running, so it never reads a missing
            // source.
            if (!_audioSource)
            {
                Debug.LogError($"[{nameof(ResonanceSpatializeFixer)}] No AudioSource attached.", this);
                enabled = false;
            }
        }

        private void Update()
        {
            if (_audioSource.spatialize && !_audioSource.isPlaying)
            {
                _audioSource.spatialize = false;
            }
            else if (!_audioSource.spatialize && _audioSource.isPlaying)
            {
                _audioSource.spatialize = true;
            }
        }
    }
}
