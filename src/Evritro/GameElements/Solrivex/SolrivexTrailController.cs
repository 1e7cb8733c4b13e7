/*
 * Shows and hides a main figure by fading its dissolve material, its flake particles and its
 * light, and can spawn a chain of tinted copies that trail behind it. SpawnTrailCoroutine creates
 * the copies once, staggered by _trailOffset. Update then drags each copy toward the one ahead of
 * it and eases its brightness toward the main figure's visibility. The animator methods drive the
 * main figure and every copy together, so they need the spawn to have filled _solrivexAnimators,
 * and showing through SetVisibility needs _trailTransforms to exist.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements.Solrivex
{
    public class SolrivexTrailController : MonoBehaviour
    {
        [SerializeField] private GameObject _solrivexMain;
        [SerializeField] private Renderer _solrivexMainRenderer;
        [SerializeField] private Renderer _solrivexFlakesRenderer;
        [SerializeField] private GameObject _solrivexTrailPrefab;
        [SerializeField] private Gradient _trailGradient;
        [SerializeField] private Light _solrivexLight;
    
        [SerializeField] private float _colorIntensity = 1.5f;
        [SerializeField] private int _trailAmount = 3;
        [SerializeField] private float _trailOffset = 0.05f;
        
        private Transform _solrivexMainTransform;
        private Material _solrivexMaterial;
        private Material _flakesMaterial;
        private Animator[] _solrivexAnimators;
        private Material[] _trailMaterials;
        private Transform[] _trailTransforms;
        /// <summary>
        /// _fadeDuration is the length of each SetVisibility fade; the other two fields hold values
        /// captured in Awake.
        /// </summary>
        private float _fadeDuration = 1, _solrivexLightIntensity, _flakesPointSize;

        private readonly int _dissolvePhaseID = Shader.PropertyToID("_DissolvePhase");
        private readonly int _brightnessID = Shader.PropertyToID("_Brightness");
        private readonly int _amplitudeID = Shader.PropertyToID("_Amplitude");
        private readonly int _pointSizeID = Shader.PropertyToID("_PointSize");
        private readonly int _colorID = Shader.PropertyToID("_Color");
        private readonly int _fSpeedMultiplierHash = Animator.StringToHash("fSpeedMultiplier");
        private readonly int _iDanceHash = Animator.StringToHash("iDance");
        
        public bool SpawnedTrail { get; private set; }
    
        private void Awake()
        {
            // The light's configured intensity is kept as the full-visibility target, and the
            // figure starts dark: light off, dissolve phase 1 and flakes brightness 0.
            _solrivexLightIntensity = _solrivexLight.intensity;
            _solrivexLight.intensity = 0;
            _solrivexMainTransform = _solrivexMain.transform;
            // Reading .material gives each renderer its own material copy, which is why OnDestroy
            // destroys these.
            _solrivexMaterial = _solrivexMainRenderer.material;
            _flakesMaterial = _solrivexFlakesRenderer.material;
            _flakesPointSize = _flakesMaterial.GetFloat(_pointSizeID);
            _solrivexMaterial.SetFloat(_dissolvePhaseID, 1);
            _flakesMaterial.SetFloat(_brightnessID, 0);
        }
    
        public IEnumerator SpawnTrailCoroutine(float animSpeed)
        {
            // Once the trail exists, a second call does nothing. SpawnedTrail turns true only
            // after the last copy has been made.
            if (SpawnedTrail)
                yield break;
            
            // Index 0 is the main figure's animator; copy k uses animator index k + 1 and material
            // and transform index k.
            _solrivexAnimators = new Animator[_trailAmount + 1];
            _trailMaterials = new Material[_trailAmount];
            _trailTransforms = new Transform[_trailAmount];
            
            // Deactivating and then reactivating gives the main figure a fresh activation even if
            // it was already shown.
            if (_solrivexMain.activeSelf)
                _solrivexMain.SetActive(false);
        
            _solrivexMaterial.SetFloat(_dissolvePhaseID, 1);
            _flakesMaterial.SetFloat(_brightnessID, 0);
            _solrivexMain.SetActive(true);
            
            _solrivexAnimators[0] = _solrivexMain.GetComponentInChildren<Animator>();
            _solrivexAnimators[0].SetFloat(_fSpeedMultiplierHash, animSpeed);
            _solrivexAnimators[0].SetInteger(_iDanceHash, 0);

            for (var i = 1; i < _solrivexAnimators.Length; i++)
            {
                // Each copy appears _trailOffset seconds after the previous one, at the main
                // figure's pose at that moment.
                yield return new WaitForSeconds(_trailOffset);
            
                var g = Instantiate(_solrivexTrailPrefab, _solrivexMainTransform.position, _solrivexMainTransform.rotation, transform);
                _trailTransforms[i - 1] = g.transform;
                _trailMaterials[i - 1] = g.GetComponentInChildren<Renderer>().material;
                _solrivexAnimators[i] = g.GetComponent<Animator>();
                // E.g. a _trailAmount of 3 gives gradient positions 0, 0.33 and 0.67, so the end
                // of the gradient is never sampled.
                var progress = (i - 1f) / _trailAmount;
                var color = _trailGradient.Evaluate(progress) * _colorIntensity;

                _trailMaterials[i - 1].SetColor(_colorID, color);
                // Copies start dark, and Update brightens them toward the main figure's
                // visibility.
                _trailMaterials[i - 1].SetFloat(_brightnessID, 0);
                _solrivexAnimators[i].SetFloat(_fSpeedMultiplierHash, animSpeed);
                _solrivexAnimators[i].SetInteger(_iDanceHash, 0);
            }

            SpawnedTrail = true;
            yield return null;
        }

        public void SetAnimatorTriggers(string trigger)
        {
            StartCoroutine(TriggerCoroutine(trigger));
        }

        private IEnumerator TriggerCoroutine(string trigger)
        {
            // Fires the trigger down the chain with the same _trailOffset stagger used when
            // spawning.
            for (var i = 0; i < _solrivexAnimators.Length; i++)
            {
                _solrivexAnimators[i].SetTrigger(trigger);
                yield return new WaitForSeconds(_trailOffset);
            }
        }

        public void SetAnimatorDance(int value)
        {
            for (int i = 0; i < _solrivexAnimators.Length; i++)
            {
                _solrivexAnimators[i].SetInteger(_iDanceHash, value);
            }
        }
        
        public void SetAnimatorSpeed(float animSpeed)
        {
            for (int i = 0; i < _solrivexAnimators.Length; i++)
            {
                _solrivexAnimators[i].SetFloat(_fSpeedMultiplierHash, animSpeed);
            }
        }

        public float SetVisibility(bool enabled, bool instant = false)
        {
            // visible holds the dissolve phase for the requested state: 0 when showing and 1 when
            // hiding. invisible is its complement and scales the light and the trail brightness.
            float visible = enabled ? 0 : 1;
            var invisible = 1 - visible;
        
            if (enabled)
            {
                // Before showing, the copies snap onto the main figure, so they start stacked on
                // it rather than where they were left.
                for (int i = 0; i < _trailTransforms.Length; i++)
                {
                    _trailTransforms[i].position = _solrivexMainTransform.position;
                    _trailTransforms[i].rotation = _solrivexMainTransform.rotation;
                    _trailTransforms[i].localScale = _solrivexMainTransform.localScale;
                }
            }
            
            // Instant mode sets the final values without tweens and reports 0 seconds.
            if (instant)
            {
                _solrivexMaterial.SetFloat(_dissolvePhaseID, visible);
                _flakesMaterial.SetFloat(_brightnessID, visible);
                _solrivexLight.intensity = invisible * _solrivexLightIntensity;
                
                if (SpawnedTrail)
                {
                    for (var i = 0; i < _trailMaterials.Length; i++)
                        _trailMaterials[i].SetFloat(_brightnessID, invisible);
                }

                return 0;
            }
            var duration = _fadeDuration;
            
            // Kills earlier fades that carry this id, so a new call does not fight a running one.
            DOTween.Kill(this);
            _solrivexLight.DOIntensity(invisible * _solrivexLightIntensity, duration).SetEase(Ease.OutBack);
            // When showing, the dissolve waits 0.5 s and the flakes start at once. When hiding,
            // the flakes wait 0.5 s and the dissolve starts at once.
            DOVirtual.Float(invisible, visible, duration, x => _solrivexMaterial.SetFloat(_dissolvePhaseID, x))
                .SetDelay(invisible / 2).SetId(this);
            // Showing runs flakes brightness from 0 to 1 and then sets it to 0 on completion;
            // hiding runs it from 1 to 0.
            DOVirtual.Float(visible, invisible, duration, x => _flakesMaterial.SetFloat(_brightnessID, x))
                .SetDelay(visible / 2).SetId(this).OnComplete(() => { _flakesMaterial.SetFloat(_brightnessID, 0);});
            DOVirtual.Float(invisible, visible, duration, x => _flakesMaterial.SetFloat(_amplitudeID, x))
                .SetDelay(visible / 2).SetId(this);
            // Point size grows from 0 to the size read in Awake when showing, and shrinks to 0
            // when hiding.
            DOVirtual.Float(visible * _flakesPointSize, invisible * _flakesPointSize, duration,
                    x => _flakesMaterial.SetFloat(_pointSizeID, x))
                .SetId(this).SetDelay(visible / 2);
            // Returns the fade length plus the longest delay, which is 1.5 s with the default
            // duration, so callers can wait for the whole fade.
            return duration + 0.5f;
        }

        private void Update()
        {
            if (!SpawnedTrail) return;
            // Copy 0 follows the main figure and each later copy follows the one before it, so the
            // lag adds up along the chain.
            for (var i = 0; i < _trailTransforms.Length; i++)
            {
                var targetTransform = i == 0 ? _solrivexMainTransform : _trailTransforms[i - 1];
                var trailTransform = _trailTransforms[i];
                
                // Stops at the first destroyed link, which leaves the rest of the chain still.
                if (targetTransform == null || trailTransform == null) break;
                // A factor of 3 * deltaTime closes about 5% of the gap per frame at 60 fps.
                trailTransform.position = Vector3.Lerp(trailTransform.position, targetTransform.position, 3 * Time.deltaTime);
                trailTransform.rotation = Quaternion.Slerp(trailTransform.rotation, targetTransform.rotation, 3 * Time.deltaTime);
                trailTransform.localScale = Vector3.Lerp(trailTransform.localScale, targetTransform.localScale, 3 * Time.deltaTime);

                // Brightness eases toward 1 minus the main dissolve phase, so the copies fade in
                // after the main figure shows and fade out after it hides.
                _trailMaterials[i].SetFloat(_brightnessID, Mathf.Lerp(_trailMaterials[i].GetFloat(_brightnessID), 1 - _solrivexMaterial.GetFloat(_dissolvePhaseID), 1 * Time.deltaTime));
            }
        }

        private void OnDestroy()
        {
            // The instanced materials go with this object, after the fades that write to them.
            DOTween.Kill(this);
            Destroy(_solrivexMaterial);
            Destroy(_flakesMaterial);
            // Trail materials exist only once a spawn has started.
            if (_trailMaterials == null) return;
            for (var i = 0; i < _trailMaterials.Length; i++)
                Destroy(_trailMaterials[i]);
        }
    }
}
