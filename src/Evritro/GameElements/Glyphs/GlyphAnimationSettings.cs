/*
 * Holds tuned timing values and effect prefabs in one project asset, so every glyph that
 * references it shares the same numbers. GlyphStateSwitcher reads GazeDuration to set the charge
 * speed and RevealDuration and RestoreWaitTime to pace reveal and restore. It also instantiates
 * the charge sound and charge particle prefabs from here.
 */
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements.Glyphs
{
    [CreateAssetMenu(menuName = "Evritro AR/GlyphAnimationSettings")] //Add to project asset menu
    public class GlyphAnimationSettings : ScriptableObject
    {
        [Header("Timing")]
        [SerializeField] private float _gazeDuration = 0.5f;
        [SerializeField] private float _laserDuration = 3;
        [SerializeField] private float _revealDuration = 2.5f;
        /// <summary>
        /// Has no default, so it is 0 unless set in the asset, and the restore then starts as soon
        /// as the reveal ends.
        /// </summary>
        [SerializeField] private float _restoreWaitTime;
        [SerializeField] private float _fadeOutDuration = 2.5f;

        [Header("Effects")]
        [SerializeField] private GameObject _chargeSfxPrefab;
        [SerializeField] private GameObject _laserPewSfxPrefab;
        [SerializeField] private GameObject _caveFigureFadeSfxPrefab;
        
        [SerializeField] private ParticleSystem _chargeParticleSystemPrefab;
        [SerializeField] private ParticleSystem _spiralParticleSystemPrefab;
        [SerializeField] private ParticleSystem _laserStartParticleSystemPrefab;
        [SerializeField] private ParticleSystem _laserEndParticleSystemPrefab;

        /// <summary>
        /// Charge progress runs from 0 to 1 at speed 1 / GazeDuration, so the default 0.5 gives
        /// speed 2 and a full charge from zero in 0.5 seconds.
        /// </summary>
        public float GazeDuration { get { return _gazeDuration; } }
        public float LaserDuration { get { return _laserDuration; } }
        public float RevealDuration { get { return _revealDuration; } }
        public float RestoreWaitTime { get { return _restoreWaitTime; } }
        public float FadeOutDuration { get { return _fadeOutDuration; } }

        /// <summary>
        /// Looks the component up on every access, and GetComponent yields null if the prefab has
        /// no AudioSource.
        /// </summary>
        public AudioSource ChargeSfxPrefab { get { return _chargeSfxPrefab.GetComponent<AudioSource>(); } }
        public AudioSource LaserPewSfxPrefab { get { return _laserPewSfxPrefab.GetComponent<AudioSource>(); } }
        public AudioSource CaveFigureFadeSfxPrefab { get { return _caveFigureFadeSfxPrefab.GetComponent<AudioSource>(); } }

        public ParticleSystem ChargeParticleSystemPrefab { get { return _chargeParticleSystemPrefab; } }
        public ParticleSystem SpiralParticleSystemPrefab { get { return _spiralParticleSystemPrefab; } }
        public ParticleSystem LaserStartParticleSystemPrefab { get { return _laserStartParticleSystemPrefab; } }
        public ParticleSystem LaserEndParticleSystemPrefab { get { return _laserEndParticleSystemPrefab; } }

    }
}
