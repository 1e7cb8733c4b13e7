/*
 * Pulses one laser line on each musical beat. Awake caches the renderer's original colours and
 * subscribes to beat notifications. On each Beat, the width jumps to a multiplier and eases back
 * to 1 over 0.25 s while the colour fades from the pulse colour to the cached original. Both
 * tweens share this component as their id, so a new beat or destruction stops the previous pulse.
 */
using DG.Tweening;
using Evritro.Audio;
using UnityEngine;

namespace Evritro.VisualEffects
{
    public class LaserAudioPulse : MonoBehaviour
    {
        [SerializeField]
        private Color _audioPulseColor;
        [Range(1f, 10f), SerializeField]
        private float _audioPulseWidthMultiplier = 3f;
        [SerializeField]
        private LineRenderer _laserLineRenderer;

        private Color2 _lineStartColor2, _lineAudioColor2;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so this fills in
        /// the renderer from the same GameObject if none is assigned.
        /// </summary>
        private void Reset()
        {
            if (_laserLineRenderer == null)
            {
                _laserLineRenderer = GetComponent<LineRenderer>();
            }
        }

        void Awake()
        {
            // Cached once, so later changes to the renderer's colours are not treated as its
            // resting colour.
            _lineStartColor2 = new Color2(_laserLineRenderer.startColor, _laserLineRenderer.endColor);
            _lineAudioColor2 = new Color2(_audioPulseColor, _audioPulseColor);

            BeatNotification.AddListener(AudioPulse);
        }

        void OnDestroy()
        {
            DOTween.Kill(this, false);
            BeatNotification.RemoveListener(AudioPulse);
        }

        private void AudioPulse(BeatType beat)
        {
            if (beat.Contains(BeatType.Beat))
            {
                AudioPulse(_audioPulseWidthMultiplier);
            }
        }

        private void AudioPulse(float width = 3f)
        {
            // Stops the previous pulse without completing it, so rapid beats restart from the full
            // width and pulse colour.
            DOTween.Kill(this, false);

            DOVirtual.Float(width, 1f, .25f, x =>
            {
                _laserLineRenderer.widthMultiplier = x;
            })
                .SetEase(Ease.OutBack)
                .SetId(this);

            _laserLineRenderer.DOColor(_lineAudioColor2, _lineStartColor2, .25f)
                .SetEase(Ease.OutBack)
                .SetId(this);
        }
    }
}
