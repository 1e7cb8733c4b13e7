/*
 * Makes a set of background line-renderer lasers pulse in time with the music. Awake can start
 * endless, staggered back-and-forth rotation tweens on every laser. While the component is
 * enabled, beat notifications that carry the Beat flag dim all lasers and then light either the
 * next configured pattern or a random subset. Each lighting change goes through UpdateLaser, which
 * tweens colour and width and tags its tweens with the laser so that a later change cancels them.
 */
using System.Collections.Generic;
using DG.Tweening;
using Evritro.Audio;
using UnityEngine;

namespace Evritro.VisualEffects
{
    public class CaveBackgroundLasers : MonoBehaviour
    {
        /// <summary>
        /// Every laser the component controls; dimming, random selection and rotation all work over
        /// this array.
        /// </summary>
        [SerializeField]
        private LineRenderer[] _allLasers;
        [SerializeField]
        private LaserPattern[] _laserPatterns;
        [SerializeField]
        private bool _randomizePatterns = false;

        /// <summary>
        /// Peak width multiplier reached during a pulse before the width eases back.
        /// </summary>
        [SerializeField, Range(1f, 10f)]
        private float _pulseWidthMultiplier = 1.5f;

        [SerializeField, Header("Laser settings")]
        private Color _laserDimmedColor;
        [SerializeField]
        private Color _laserPulseColorStart;
        [SerializeField]
        private Color _laserPulseColorEnd;

        [SerializeField, Header("Optional Rotation")]
        private bool _enableRotation;
        [SerializeField]
        private Vector3 _laserRotation;
        [SerializeField]
        private float _laserRotationDuration = 1f;
        [SerializeField]
        private Ease _laserRotationEasing;
        [SerializeField]
        private float _laserRotationDelayPerLaser = .1f;

        private Color2 _lineAudioColor;
        private int _patternIndex = 0;

        /// <summary>
        /// Serializable so that each group of lasers can be filled in from the Inspector.
        /// </summary>
        [System.Serializable]
        public class LaserPattern
        {
            [SerializeField]
            private LineRenderer[] _lasers;

            public LineRenderer[] Lasers => _lasers;
        }
        private void Awake()
        {
            if (_enableRotation && _laserRotation != Vector3.zero)
            {
                for (int x = 0; x < _allLasers.Length; x++)
                {
                    Transform t = _allLasers[x].transform;
                    // Rotation is relative to each laser's starting angles. A loop count of -1
                    // repeats forever, Yoyo swings the laser there and back, and each laser starts
                    // its swing _laserRotationDelayPerLaser seconds after the previous one.
                    t.DORotate(t.eulerAngles + _laserRotation, _laserRotationDuration)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(_laserRotationEasing)
                        .SetDelay(x * _laserRotationDelayPerLaser);
                }
            }
        }

        void OnEnable()
        {
            BeatNotification.AddListener(AudioPulse);
        }

        void OnDisable()
        {
            // Dims the lasers before unsubscribing, so a disabled component leaves no laser lit.
            DimAllLasers();
            BeatNotification.RemoveListener(AudioPulse);
        }

        /// <summary>
        /// Every beat triggers the same pulse, whatever other flags it carries.
        /// </summary>
        private void AudioPulse(BeatType beat)
        {
            if (beat.Contains(BeatType.Beat))
            {
                // _randomizePatterns is read on every beat, so changing it at runtime switches the
                // mode on the next beat.
                if (_randomizePatterns) RandomLaserPattern();
                else CycleLaserPattern();
            }
        }

        private void DimAllLasers()
        {
            foreach (LineRenderer laser in _allLasers)
            {
                UpdateLaser(laser, _laserDimmedColor, _laserDimmedColor);
            }
        }

        private void RandomLaserPattern()
        {
            DimAllLasers();

            // The integer Random.Range excludes its upper bound, so this picks between 1 and the
            // total number of lasers. Picking the total lights every laser without random
            // selection.
            int amountOfLasers = UnityEngine.Random.Range(1, _allLasers.Length + 1);

            if (amountOfLasers == _allLasers.Length)
            {
                foreach (LineRenderer laser in _allLasers)
                {
                    UpdateLaser(laser, _laserPulseColorStart, _laserPulseColorEnd, _pulseWidthMultiplier);
                }
                return;
            }

            List<LineRenderer> randomLasers = new List<LineRenderer>();

            // Draws with replacement and skips repeats, so fewer lasers than drawn can light. For
            // example, 3 draws that return lasers 2, 2 and 5 light only two lasers.
            for (; amountOfLasers > 0; amountOfLasers--)
            {
                LineRenderer laser = _allLasers[UnityEngine.Random.Range(0, _allLasers.Length)];

                if (!randomLasers.Contains(laser))
                {
                    randomLasers.Add(laser);
                }
            }

            foreach (LineRenderer laser in randomLasers)
            {
                UpdateLaser(laser, _laserPulseColorStart, _laserPulseColorEnd, _pulseWidthMultiplier);
            }
        }

        private void CycleLaserPattern()
        {
            DimAllLasers();

            // The index advances before use, so the first beat lights pattern 1 and pattern 0
            // comes last in each cycle. With three patterns the order is 1, 2, 0, 1, and so on.
            _patternIndex = (_patternIndex + 1) % _laserPatterns.Length;

            foreach (LineRenderer laser in _laserPatterns[_patternIndex].Lasers)
            {
                UpdateLaser(laser, _laserPulseColorStart, _laserPulseColorEnd, _pulseWidthMultiplier);
            }
        }

        private void UpdateLaser(LineRenderer laser, Color targetColorStart, Color targetColorEnd, float targetWidth = 1f)
        {
            // Cancels unfinished tweens tagged with this laser, without completing them, so a new
            // beat restarts the colour and width change from the current values.
            DOTween.Kill(laser, false);

            Color2 startColor2 = new Color2(laser.startColor, laser.endColor);
            Color2 targetColor2 = new Color2(targetColorStart, targetColorEnd);
            // Both colours keep the laser's current alpha at each end, so the tween changes only
            // RGB and alpha set on the renderer survives pulsing and dimming.
            startColor2.ca.a = targetColor2.ca.a = laser.startColor.a;
            startColor2.cb.a = targetColor2.cb.a = laser.endColor.a;

            laser.DOColor(startColor2, targetColor2, .25f)
                .SetEase(Ease.OutBack)
                .SetId(laser);

            // A pulse width loops twice in Yoyo mode: it swells to targetWidth for 0.25 s and then
            // returns to the starting width. Dimming instead eases the width straight to 1.
            if (targetWidth != 1f)
            {
                DOVirtual.Float(laser.widthMultiplier, targetWidth, .25f, x =>
                {
                    laser.widthMultiplier = x;
                })
                .SetEase(Ease.OutBack)
                .SetLoops(2, LoopType.Yoyo)
                .SetId(laser);
            }
            else
            {
                DOVirtual.Float(laser.widthMultiplier, targetWidth, .25f, x =>
                {
                    laser.widthMultiplier = x;
                })
                .SetEase(Ease.OutBack)
                .SetId(laser);
            }
        }

    }
}
