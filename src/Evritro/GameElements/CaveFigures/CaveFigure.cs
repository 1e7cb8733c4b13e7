/*
 * Controls one cave figure's visibility, animation, particles, wandering and audio. Visibility is
 * a transition-phase float on the figure's own material instance. Every fade tween is tagged with
 * this component, so a new fade, Deactivate or destruction cancels the one already running.
 * Activate and Deactivate switch the optional particle and navigation helpers on and off, and
 * Appear and Dance set animator parameters. Remove either destroys the object at once or fades it
 * out and destroys it when the fade completes.
 */
using DG.Tweening;
using Evritro.GameElements.Glyphs;
using UnityEngine;

namespace Evritro.GameElements.CaveFigures
{
    public class CaveFigure : MonoBehaviour
    {
        private static readonly int TimeOffsetID = Shader.PropertyToID("_TimeOffset");
        private static readonly int TransitionPhaseID = Shader.PropertyToID("_TransitionPhase");
        
        [SerializeField]
        private GlyphAnimationSettings _glyphAnimationSettings;

        [SerializeField]
        private CaveFigureParticleController _particleController;

        [SerializeField]
        private CaveFigureAgentWandering _navigation;
        
        [SerializeField]
        private CaveFigureAudioEffects _audioEffects;

        [SerializeField]
        private Animator _animator;
        
        [SerializeField]
        private SkinnedMeshRenderer _skinnedMeshRenderer;

        [SerializeField]
        [Range (0, 1)]
        private float _audioIntensity;
        /// <summary>
        /// This is the figure's own copy from the renderer's material property, so phase changes
        /// affect only this figure.
        /// </summary>
        private Material _material;
        public Material FigureMaterial => _material;

        [SerializeField]
        private float _revealRadius = 1f;

        [SerializeField]
        private float _revealHeight = 1f;
        public float RevealHeight => _revealHeight;

        public int AudioLayer { get; set; }

        private void Awake ()
        {
            if (_navigation != null) _navigation.Deactivate();
            _material = _skinnedMeshRenderer.material;
            // Each figure gets a random 0–3 time offset, so otherwise identical figures don't
            // share the same shader value.
            _material.SetFloat(TimeOffsetID, Random.Range (0f, 3f));
        }

        private void OnDestroy ()
        {
            DOTween.Kill (this);
        }

        public void SetAudioSources (AudioSource a, AudioSource b)
        {
            if (_audioEffects == null)
            {
                return;
            }
            _audioEffects.Setup (a, b);
        }

        public void Deactivate ()
        {
            // Make sure they aren't visible in the scene. A fade still running is killed, or it
            // would show them again.
            DOTween.Kill (this);
            // Zero is the phase that Remove fades toward, so this puts the figure straight into
            // its faded-out state.
            _material.SetFloat ("_TransitionPhase", 0f);
            if (_audioEffects != null) _audioEffects.DoFade (0f, 0f, 0f);
            if (_particleController != null) _particleController.Deactivate ();
            if (_navigation != null) _navigation.Deactivate ();
        }
        
        /// <summary>
        ///     Turns on particles and starts moving.
        /// </summary>
        public void Activate()
        {
            if (_particleController != null) _particleController.Activate ();
            if (_navigation != null) _navigation.Activate ();
        }
        
        /// <summary>
        ///     Reveals the figure.
        /// </summary>
        public void Appear ()
        {
            
            _animator.SetTrigger ("tAppear");
        }

        public void Dance (int dance)
        {
            _animator.SetInteger ("iDance", dance);
            _animator.SetTrigger ("tDance");
        }
        
        /// <summary>
        ///     Removes the figure (either instantly or after fade). stops particles and navigation.
        /// </summary>
        public void Remove (bool instant = false)
        {
            if (_particleController != null) _particleController.Deactivate ();
            if (_navigation != null) _navigation.Deactivate ();
            if (instant)
            {
                Destroy (gameObject);
            }
            else
            {
                // The object is destroyed by the fade's completion callback after FadeOutDuration
                // seconds.
                DoFade (0f, _glyphAnimationSettings.FadeOutDuration, true);
            }
        }

        public void DoFade (float target, float duration, bool destroyOnComplete = false)
        {
            // Killing by id stops two fades from writing the phase at once; a killed fade never
            // runs its destroy-on-complete callback.
            DOTween.Kill (this);
            // Starting from the current shader value lets a fade reverse smoothly partway through,
            // for example from 0.4 back up to 1.
            var curValue = _material.GetFloat(TransitionPhaseID);
            DOVirtual.Float (curValue, target, duration, x => _material.SetFloat (TransitionPhaseID, x))
                     .OnComplete (() => { if (destroyOnComplete) Destroy (gameObject); })
                     .SetId (this);

            if (_audioEffects != null)
            {
                // When fading in, the audio effect is delayed by the fade duration; otherwise it starts immediately.
                var targetDelay = target == 1 ? duration : 0;
                // The audio fades over half the visual duration: fading in over 2 s starts the
                // audio at 2 s and finishes it at 3 s.
                _audioEffects.DoFade(target, duration/2, targetDelay);
            }
        }

        private void OnDrawGizmosSelected ()
        {
            Gizmos.color = new Color (1, 0, 0, 0.25f);
            // Draws the reveal radius at the base and again RevealHeight above it.
            Gizmos.DrawWireSphere (transform.position, _revealRadius);
            Gizmos.DrawWireSphere (transform.TransformPoint (Vector3.up * _revealHeight), _revealRadius);
        }
    }
}
