/*
 * Raises a set of rock transforms one at a time, keeps each rock bobbing and spinning, and then
 * waits for a collider tagged Gaze to stay inside this trigger while a gaze curve runs.
 * ActivateRock lifts a rock. When the rock at index CaveSettings.RockCount - 1 lands, the laser
 * level goes to 2 and gazing is enabled. Entering the trigger starts StartGaze, which turns the
 * rock group, and leaving stops it. A finished gaze sets laser level 3, moves the group to local y
 * 10 and then invokes OnLoadNextPhase. Start must run before ActivateRock or DoGaze, because both
 * use the tween sequence it creates.
 */
using System;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using Evritro.VisualEffects;
using UnityEngine;

namespace Evritro.GameElements
{
    public class FloatingRocks : MonoBehaviour
    {
        [Header("FloatingRocks")] 
        [SerializeField] private Transform[] _rocks;
        /// <summary>
        /// ActivateRock splits this total across the rocks; the timing is worked through there.
        /// </summary>
        [SerializeField] private float _floatDuration = 3;
        [SerializeField] private float _floatHeight;
        [SerializeField] private Transform _rockGroup;
        /// <summary>
        /// StartGaze cannot finish before t passes this value. t advances by deltaTime times
        /// SpeedMultiplier each frame.
        /// </summary>
        [SerializeField] private float _gazeTime = 3;
        [SerializeField] private LaserBeamLevelController _laserBeamLevelController;
        [SerializeField] private CaveSettings CaveSettings;
        public Action OnLoadNextPhase;
        /// <summary>
        /// Scales how fast both the gaze curve and the float curve are walked.
        /// </summary>
        [SerializeField] private float SpeedMultiplier = 1;

        private bool _allGlyphsUnlocked;
        public bool AllGlyphsUnlocked
        {
            get => _allGlyphsUnlocked;
            set => _allGlyphsUnlocked = value;
        }

        private Sequence _rocksTweenSequence;
        // Start is called before the first frame update
        private void Start()
        {
            _rocksTweenSequence = DOTween.Sequence();
        }

        private Coroutine _gazeCoroutine;
        private bool _inGaze;
        private bool _gazeComplete;
        private bool _allRocksRaised;
        public void SetupInitialRocks(int count)
        {
            // A count above the array length leaves every rock active. Otherwise rocks at index
            // count and above are hidden, e.g. count 3 of 5 hides indices 3 and 4.
            if (count > _rocks.Length) return;
            for (var i = 0; i < _rocks.Length; i++)
            {
                if(i >= count)
                    _rocks[i].gameObject.SetActive(false);
            }
        }
        private void OnTriggerEnter(Collider other)
        {
            // A gaze only counts once ActivateRock has raised the last rock, and never again after
            // a gaze has completed.
            if(!_allRocksRaised) return;
            
            if (_gazeComplete) return;
            var player = other.CompareTag("Gaze");
            if(player)
            {
                Debug.Log("Player");
                _inGaze = true;
                DoGaze();
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (_gazeComplete) return;
            if (!other.CompareTag("Gaze")) return;
            // Leaving cancels the running gaze and its progress is lost, so the next entry starts
            // the curve from zero.
            if(_gazeCoroutine != null) StopCoroutine(_gazeCoroutine);
            if(_allRocksRaised)
                _rockGroup.DOLocalRotate(Vector3.up * (_rockGroup.localRotation.y + 30), 1, RotateMode.WorldAxisAdd);
            _inGaze = false;
        }

        public void ActivateRock(int _rockID)
        {
            // E.g. a _floatDuration of 3 with 5 rocks gives 0.5 s: each rock waits about 0.45 s
            // and then rises over 0.65 s.
            float duration = _floatDuration / (_rocks.Length + 1);
            if (_rockID < _rocks.Length)
            {
                _rocks[_rockID].DOLocalMoveY(_floatHeight, duration * 1.3f).SetDelay(duration / 1.1f).OnComplete(() =>
                {
                    StartCoroutine(DoFloatRocks(_rockID));
                    // Only the rock at RockCount - 1 unlocks gazing, so if that index is never
                    // activated, gazing stays disabled.
                    if (_rockID == CaveSettings.RockCount - 1)
                    {
                        _laserBeamLevelController.SetLaserBeamLevel(2, true);
                        _allRocksRaised = true;
                    }
                    // Adds an endless linear spin of 359 degrees every 5 s to the sequence that
                    // DoGaze pauses.
                    _rocksTweenSequence.Append(_rocks[_rockID].DOLocalRotate(Vector3.up * 359, 5, RotateMode.WorldAxisAdd)
                            .SetLoops(-1)
                            .SetEase(Ease.Linear));

                });
            }
        }

        private void OnRockComplete(int count)
        {
            if (count >= _rocks.Length - 1)
            {
                Debug.Log("Rock Complete");
                _allGlyphsUnlocked = true;
            }
        }

        [ContextMenu("DoGaze")]
        private void DoGaze()
        {
            // Pauses the per-rock spins while the gaze curve turns the group. Starting a fresh
            // coroutine resets the gaze progress.
            _rocksTweenSequence.Pause();
            if(_gazeCoroutine != null) StopCoroutine(_gazeCoroutine);
            _gazeCoroutine = StartCoroutine(StartGaze());        
        }

        private IEnumerator StartGaze()
        {
            float t = 0, tStep = 0;
            tStep = CaveSettings.GazeCurve.Evaluate(t);

            // The loop runs while t is within the last key and the curve neither ping-pongs nor
            // clamps forever, or while t has not passed _gazeTime. With either of those wrap
            // modes, only _gazeTime ends it.
            while ((t <= CaveSettings.GazeCurve.keys[CaveSettings.GazeCurve.length - 1].time
                   && CaveSettings.GazeCurve.postWrapMode != WrapMode.PingPong
                   && CaveSettings.GazeCurve.postWrapMode != WrapMode.ClampForever) || t <= _gazeTime)
            {
                if (_inGaze)
                {
                    t += Time.deltaTime * SpeedMultiplier;
                    tStep = CaveSettings.GazeCurve.Evaluate(t);
                
                    // The curve value is applied as degrees per frame, so the turn speed also
                    // depends on frame rate.
                    _rockGroup.Rotate(Vector3.up, tStep, Space.World);
                    yield return null;
                }
                else
                {
                    // Leaving the trigger ends the coroutine without completing the gaze.
                    yield break;
                }          
            }
            Debug.Log("Gaze complete");
            _gazeComplete = true;
            _laserBeamLevelController.SetLaserBeamLevel(3, true);
            // OnLoadNextPhase fires only after the one-second bouncing move has finished.
            _rockGroup.DOLocalMoveY(10, 1).SetEase(Ease.InBounce).OnComplete(() =>
            {
                if (OnLoadNextPhase != null)
                    OnLoadNextPhase();
            });
        }
        
        [ContextMenu("DoFloat")]
        private void FloatRock()
        {
            StartCoroutine(DoFloatRocks(0));
        }

        private IEnumerator DoFloatRocks(int id)
        {
            float t = 0, tStep = 0;
            tStep = CaveSettings.RockFloatCurve.Evaluate(t);
            // Each rock gets its own bob amplitude between 0.15 and 0.25.
            var amp = UnityEngine.Random.Range(0.15f, 0.25f);

            // With PingPong or ClampForever post wrap this loop never ends, so the rock keeps
            // bobbing for as long as the coroutine lives.
            while (t <= CaveSettings.RockFloatCurve.keys[CaveSettings.RockFloatCurve.length - 1].time
                   || CaveSettings.RockFloatCurve.postWrapMode == WrapMode.PingPong
                   || CaveSettings.RockFloatCurve.postWrapMode == WrapMode.ClampForever)
            {
                t += Time.deltaTime * SpeedMultiplier;
                tStep = CaveSettings.RockFloatCurve.Evaluate(t);

                // Only y changes: e.g. a curve value of 1, amp 0.2 and _floatHeight 2 give local y
                // 2.2, while x and z stay where the rise left them.
                _rocks[id].localPosition = new Vector3(_rocks[id].localPosition.x,
                    tStep * amp + _floatHeight, _rocks[id].localPosition.z);

                yield return null;
            }
        }
    }
}
