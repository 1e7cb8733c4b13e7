/*
 * Plays a timed glitch transition on the AR camera using a Glitch post-effect from the Colorful
 * library. Init must run first: it adds the Glitch component to the active camera, finds the
 * sibling camera-feed generator and parks the effect through ResetGlitch. StartGlitch enables the
 * effect, hands the current camera-feed texture to the glitch material and starts a coroutine that
 * ramps the effect up, then cools it down. At the end the coroutine raises OnGlitchComplete and
 * then resets the effect.
 */
using Colorful;
using Evritro.AR;
using System;
using System.Collections;
using UnityEngine;

namespace Evritro.VisualEffects
{
    public class CameraGlitchTransition : MonoBehaviour
    {
        [SerializeField] private float duration;

        /// <summary>
        /// Share of the total duration spent cooling down. For example, 0.25 with a duration of 2
        /// gives a 1.5 s ramp-up and a 0.5 s cooldown.
        /// </summary>
        [SerializeField] private float cooldownFraction;

        /// <summary>
        /// Sampled with the ramp-up fraction (0 to 1) to drive the material's "_Transition" float.
        /// </summary>
        [SerializeField] private AnimationCurve cameraFeedTransition;

        private GenerateARCameraFeed _arCameraFeed;
        
        private Camera _camera;
        private Glitch _glitch;

        private bool _initialized = false;

        /// <summary>
        /// Event that is called on glitch completion.
        /// </summary>
        public Action OnGlitchComplete;

        public bool IsInitialized => _initialized;

        /// <summary>
        /// Sets up camera glitch.
        /// </summary>
        public void Init(ARManager arManager)
        {
            _camera = arManager.GetActiveCamera();
            _glitch = _camera.gameObject.AddComponent<Glitch>();
            
            _arCameraFeed = GetComponent<GenerateARCameraFeed>();

            ResetGlitch();

            _initialized = true;
        }

        public void Disable()
        {
            Destroy(_glitch);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Kick off glitch effect.
        /// </summary>
        public void StartGlitch()
        {
            _glitch.enabled = true;

            var texture = _arCameraFeed.GetCameraFeed();
            // The shader reads the feed through "_CameraFeed", and the coroutine later blends it
            // in through "_Transition".
            _glitch.Material.SetTexture("_CameraFeed", texture);

            StartCoroutine(GlitchTransition());
        }

        public void ResetGlitch()
        {
            _glitch.Mode = Glitch.GlitchingMode.Complete;
            _glitch.SettingsInterferences.Speed = 0f;
            _glitch.SettingsInterferences.Density = 25f;
            _glitch.SettingsInterferences.MaxDisplacement = 20f;

            _glitch.SettingsTearing.YuvColorBleeding = false;
            _glitch.SettingsTearing.Speed = 0.1f;
            _glitch.SettingsTearing.Intensity = 0f;
            _glitch.SettingsTearing.MaxDisplacement = 0;

            _glitch.enabled = false;
        }

        private IEnumerator GlitchTransition()
        {
            float progress = 0f;
            bool switched = false;

            while (progress < 1f)
            {
                // Progress advances by frame time over duration, so the loop runs for about
                // duration seconds. The last step can overshoot 1, and Mathf.Lerp clamps the
                // overshoot.
                progress += Time.deltaTime / duration;

                float glitchFractionTotal = 1f - cooldownFraction;

                if (progress <= glitchFractionTotal)
                {
                    // Maps the ramp-up span onto 0–1. With cooldownFraction 0.25, progress 0.375
                    // gives 0.5, which sets interference speed 7.5 and tearing intensity 0.5.
                    float glitchFraction = progress * (1f / glitchFractionTotal);

                    _glitch.SettingsInterferences.Speed = Mathf.Lerp(0f, 15f, glitchFraction);

                    _glitch.SettingsTearing.Intensity = Mathf.Lerp(0f, 1f, glitchFraction);
                    _glitch.SettingsTearing.MaxDisplacement = Mathf.Lerp(0.05f, 0.15f, glitchFraction);

                    _glitch.Material.SetFloat("_Transition", cameraFeedTransition.Evaluate(glitchFraction));
                }
                else
                {
                    if (!switched)
                    {
                        // Runs once, on the first cooldown frame, so the camera-feed blend snaps
                        // to 0 while the noise is still at full strength.
                        _glitch.Material.SetFloat("_Transition", 0f);
                        switched = true;
                    }

                    // This local shadows the field. The divisor equals the field's value, so with
                    // 0.25, progress 0.875 gives (0.875 − 0.75) / 0.25 = 0.5 and speed 7.5.
                    float cooldownFraction = (progress - glitchFractionTotal) * (1f / (1f - glitchFractionTotal));

                    _glitch.SettingsInterferences.Speed = Mathf.Lerp(15f, 0f, cooldownFraction);

                    _glitch.SettingsTearing.Intensity = Mathf.Lerp(1f, 0f, cooldownFraction);
                    _glitch.SettingsTearing.MaxDisplacement = Mathf.Lerp(0.15f, 0.0f, cooldownFraction);
                }

                yield return null;
            }

            // Listeners run before ResetGlitch, so they still see the effect enabled at its end
            // values.
            OnGlitchComplete?.Invoke();

            ResetGlitch();
            yield return null;
        }
    }
}
