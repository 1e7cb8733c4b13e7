/*
 * Drives one glyph's visuals through idle, glowing, unlocked and restore states by tweening shader
 * properties on a material that all its renderers share. In idle the torchlight detector tracks;
 * being lit charges _ChargeProgress toward 1, and reaching 1 unlocks, while losing the light
 * drains it back. An unlock, also reachable by a mouse click or a remote unlock from GlyphSetup,
 * stops tracking and grows _MaskShrink over RevealDuration. It then disables the detector and
 * collider, waits RestoreWaitTime, shrinks the mask back and returns to idle. A charge particle
 * system and charge sound ramp with the charging state.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements.Glyphs
{
    public class GlyphStateSwitcher : MonoBehaviour
    {
        [SerializeField] private GlyphSetup _glyphSetup;
        [SerializeField] private MeshRenderer[] _renderers;
        [SerializeField] private GlyphAnimationSettings _animationSettings;

        private Collider _collider;
        private ParticleSystem _chargeParticleSystem;
        /// <summary>
        /// Unity's emission module is a handle into the particle system, so writing
        /// rateOverTimeMultiplier on this stored copy changes the live system.
        /// </summary>
        private ParticleSystem.EmissionModule _chargeParticleEmission;
        
        private Material _material;

        private GlyphTorchlightDetector _torchlightDetector;
        private TorchlightDimmer _torchlightDimmer;

        private AudioSource _chargeSfx;
        
        /// <summary>
        /// Guards against a second unlock while the reveal and restore are still running.
        /// </summary>
        private bool _unlocked;

        private void Awake()
        {
            _torchlightDetector = GetComponent<GlyphTorchlightDetector>();
            _torchlightDimmer = GetComponent<TorchlightDimmer>();
            _collider = GetComponent<Collider>();
        }

        private void Start()
        {
            // Adds a dimmer if none exists, so EnableComponents always has one to toggle.
            if (_torchlightDimmer == null) { _torchlightDimmer = gameObject.AddComponent<TorchlightDimmer>(); }
            
            _chargeSfx = Instantiate(_animationSettings.ChargeSfxPrefab, transform, false);
            
            // Renderer.material yields an instance for this renderer; assigning it to the others
            // lets one set of property changes drive every renderer.
            _material = _renderers[0].material;

            for (int i = 1; i < _renderers.Length; i++)
            {
                _renderers[i].sharedMaterial = _material;
            }
            
            // Runs before the particles exist, so EnableChargeEffect(false) returns early and only
            // the charge is zeroed.
            EnableGlyphCharging(false, true);

            InstantiateChargeParticles();
            ToIdleState();

            // The handler is removed again in OnDestroy, so the asset does not keep calling a
            // destroyed component.
            _glyphSetup.OnRemoteUnlock += OnRemoteUnlock;
        }       

        private void OnMouseDown()
        {
            if (!_unlocked)
            {
                ToUnlockedState();
            }
        }

        private void OnDestroy()
        {
            if (_torchlightDetector) { _torchlightDetector.StopTracking(); }
            
            _glyphSetup.OnRemoteUnlock -= OnRemoteUnlock;
        }

        private void OnLitByTorch()
        {
            ToGlowingState();
        }

        private void OnUnlitByTorch()
        {
            ToIdleState();
        }

        /// <summary>
        /// Unlocking is driven instead by the charge tween completing in EnableGlyphCharging.
        /// </summary>
        private void OnUnlockedByTorch()
        {
        }

        private void OnRemoteUnlock()
        {
            ToRemoteUnlockedState();
        }

        private void ToIdleState()
        {
            EnableGlyphCharging(false);
            if (!_torchlightDetector.IsTracking)
            {
                _torchlightDetector.StartTracking(OnLitByTorch, OnUnlitByTorch, OnUnlockedByTorch);
            }
        }

        private void ToGlowingState()
        {
            EnableGlyphCharging(true);
            
            _glyphSetup.GazeStart();
        }

        private void ToUnlockedState()
        {
            // Both the charge tween's OnComplete and a click can land here; only the first
            // proceeds.
            if (_unlocked) { return; }
            _unlocked = true;
            
            // A click before full charge kills the running charge tween and finishes the charge
            // over 0.2 seconds.
            if (_material.GetFloat("_ChargeProgress") < 1)
            {
                DOTween.Kill(_material);
                _material.DOFloat(1, "_ChargeProgress", 0.2f);
            }

            _torchlightDetector.StopTracking();
            _glyphSetup.UnlockGlyph();
            StartCoroutine(UpdateUnlockingStateRoutine());
        }

        private void ToRemoteUnlockedState()
        {
            // Cancels any reveal or restore already running. UnlockGlyph is not called because
            // GlyphSetup has already counted and raised the events.
            StopAllCoroutines();
            _unlocked = true;
            EnableGlyphCharging(true, true);
            _torchlightDetector.StopTracking();

            StartCoroutine(UpdateUnlockingStateRoutine());
        }

        private void ToRestoreState()
        {
            StartCoroutine(UpdateRestoreStateRoutine());
        }

        private IEnumerator UpdateUnlockingStateRoutine()
        {
            EnableChargeEffect(false);
            
            float duration = _animationSettings.RevealDuration;
            _material.DOFloat(1, "_MaskShrink", duration);
            yield return new WaitForSeconds(duration);
            // The burn and charge values change only after the reveal wait has passed.
            _material.SetFloat("_BurnAmount", 1);
            _material.SetFloat("_ChargeProgress", 0);
            // Disabling the collider and detector blocks clicks and torch triggers until the
            // restore completes.
            EnableComponents(false);
            ToRestoreState();
        }

        private IEnumerator UpdateRestoreStateRoutine()
        {
            yield return new WaitForSeconds(_animationSettings.RestoreWaitTime);
            
            float duration = _animationSettings.RevealDuration;
            _material.DOFloat(0, "_MaskShrink", duration);
            yield return new WaitForSeconds(duration);
            
            EnableComponents(true);
            // Cleared only after the mask is back, and then ToIdleState restarts tracking, which
            // StopTracking had ended.
            _unlocked = false;
            ToIdleState();
        }

        private void EnableComponents(bool isEnabled)
        {
            _torchlightDetector.enabled = isEnabled;
            _collider.enabled = isEnabled;
            if (_torchlightDimmer != null) { _torchlightDimmer.enabled = isEnabled; }
        }

        private void EnableGlyphCharging(bool isEnabled, bool instant=false)
        {
            // Killing any running charge tween lets the new one start from the current progress.
            _material.DOKill();

            // Speed-based tweens cover the remaining distance at this rate: with a 0.5 s gaze the
            // speed is 2, so draining from 0.4 takes 0.2 seconds.
            float durationScalar = 1 / _animationSettings.GazeDuration;

            if (instant) { _material.SetFloat("_ChargeProgress", isEnabled ? 1 : 0); }
            else
            {
                if (isEnabled)
                {
                    // OnComplete fires only if the charge reaches 1; losing the light kills this
                    // tween first through DOKill.
                    _material.DOFloat(1, "_ChargeProgress", durationScalar).SetSpeedBased().SetEase(Ease.Linear)
                        .OnComplete(ToUnlockedState);
                }
                else
                {
                    _material.DOFloat(0, "_ChargeProgress", durationScalar).SetSpeedBased().SetEase(Ease.Linear);
                }
            }
            
            EnableChargeEffect(isEnabled);
        }

        private void InstantiateChargeParticles()
        {
            // Centers the particles on the renderers' average position, so renderers at (0,0,0)
            // and (2,0,0) place them at (1,0,0).
            var sum = _renderers.Aggregate(Vector3.zero, (current, meshRenderer) => current + meshRenderer.transform.position);
            sum /= _renderers.Length;

            _chargeParticleSystem = Instantiate(_animationSettings.ChargeParticleSystemPrefab, sum, transform.rotation, transform);
            _chargeParticleEmission = _chargeParticleSystem.emission;

            // Emission starts at zero, so nothing appears until EnableChargeEffect ramps it up.
            _chargeParticleEmission.rateOverTimeMultiplier = 0;
        }

        private void EnableChargeEffect(bool isEnabled)
        {
            if (!isEnabled)
            {
                // Turning the effect off is skipped when the particles are not playing.
                if (!_chargeParticleSystem || !_chargeParticleSystem.isPlaying) { return; }
            }
            
            if (!_chargeParticleSystem) { InstantiateChargeParticles(); }
            
            // Kills the previous ramp, which is tagged with this particle system as its id.
            DOTween.Kill(_chargeParticleSystem);
            
            if (isEnabled)
            {
                _chargeParticleSystem.Play();
            }

            _chargeSfx.Stop();
            if (isEnabled)
            {
                _chargeSfx.Play();
            }

            
            
            // Ramps emission at 50 per second up to 50, taking 1 s from zero, or at 100 per second
            // down to 0, taking 0.5 s from 50. The system stops only after a downward ramp ends.
            DOVirtual.Float(_chargeParticleEmission.rateOverTimeMultiplier, isEnabled ? 50 : 0, isEnabled ? 50 : 100, (x) => { _chargeParticleEmission.rateOverTimeMultiplier = x; })
                .SetSpeedBased()
                .OnComplete(() =>
                {
                    if (!isEnabled) { _chargeParticleSystem.Stop(); }
                })
                .SetId(_chargeParticleSystem);
        }
    }
}
