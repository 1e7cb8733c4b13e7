/*
 * Stays hidden until the portal is placed; it registers with the AR scene setup on start and hides
 * itself. Once shown, it shows its platform too. While enabled, it listens to game events. It
 * flashes the environment light when a rock is raised or a glyph unlocked, reports the first tilt
 * brush unlock to analytics, and triggers the collapse animation on the transition to the next
 * universe. Portal, beam and platform references are exposed for other scene code.
 */
using DG.Tweening;
using UnityEngine;
using Evritro.AR;
using Evritro.Analytics;
using Evritro.GameElements;
using Evritro.GameEvents;
using Evritro.GameElements.Glyphs;
using Evritro.VisualEffects;
using Temple.GameEvents;

namespace Evritro.Environment
{
    public class CaveEnvironment : MonoBehaviour
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private CaveSettings _caveSettings;
        [SerializeField] private Animator _caveAnimator = default;

        [SerializeField] private Light _environmentLight;

        [Header("Portal Positions")] [SerializeField]
        private Transform _portalEnterFrontPosition = default;

        [SerializeField] private Transform _portalEnterBackPosition = default;

        [Header("Beam")] [SerializeField] private Transform _beamRoot = default;
        [SerializeField] private LensFlare _beamLensFlare = default;

        [Header("Listen to Events")] [SerializeField]
        private GameEventGlyphSetup _onGlyphUnlocked = default;

        [SerializeField] private GameEventGlyphSetup _onTiltBrushUnlocked = default;
        [SerializeField] private GameEventInt _onMagicRockRaised = default;
        [SerializeField] private GameEvent _onTransitionToUniverse1 = default;

        [Header("Cave Platform")] [SerializeField]
        private GameObject _cavePlatform = default;

        [Header("Visual FX")]
        [SerializeField] private CameraGlitchTransition _cameraGlitchTransition;

        [Header("Tilt Brushes")] [SerializeField]
        private ScribbleActivator[] _scribbleActivators;
        
        private int _numberOfHumanGlyphsUnlocked = 0;
        private int _tiltBrushesUnlocked = 0;

        public Transform PortalEnterFrontPosition => _portalEnterFrontPosition;
        public Transform PortalEnterBackPosition => _portalEnterBackPosition;

        public Transform BeamRoot => _beamRoot;
        public GameObject LaserBeam => _beamRoot.gameObject;
        public LensFlare BeamLensFlare => _beamLensFlare;

        public GameObject CavePlatform => _cavePlatform;
        public CameraGlitchTransition CameraGlitchTransition => _cameraGlitchTransition;
        
        /// <summary>
        /// OnEnable runs before Start, so the listeners are added first. Deactivating here then
        /// fires OnDisable, which removes them again until the portal is placed.
        /// </summary>
        void Start()
        {
            _arSceneSetup.RegisterCaveEnvironment(this);

            foreach (var scribbleActivator in _scribbleActivators)
            {
                scribbleActivator.Initialize();
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Activation re-runs OnEnable, so event listeners are only live from portal placement on;
        /// the platform comes from the scene setup's registered reference.
        /// </summary>
        public void OnPortalWasPlaced()
        {
            gameObject.SetActive(true);

            _arSceneSetup.CavePlatform.Show();
            
            _cameraGlitchTransition.Init(_arSceneSetup.ArManager);
        }

        void OnEnable()
        {
            _onMagicRockRaised.AddAction(this, OnMagicRockRaised);
            _onGlyphUnlocked.AddAction(this, OnGlyphUnlocked);
            _onTiltBrushUnlocked.AddAction(this, OnTiltBrushUnlocked);

            _onTransitionToUniverse1.AddAction(this, OnStartNextPhase);
        }

        /// <summary>
        /// Every listener added in OnEnable is removed with the same owner and handler, so
        /// deactivation by Start or Hide leaves none subscribed.
        /// </summary>
        void OnDisable()
        {
            _onMagicRockRaised.RemoveAction(this, OnMagicRockRaised);
            _onGlyphUnlocked.RemoveAction(this, OnGlyphUnlocked);
            _onTiltBrushUnlocked.RemoveAction(this, OnTiltBrushUnlocked);
            _onTransitionToUniverse1.RemoveAction(this, OnStartNextPhase);
        }
        
        private void OnMagicRockRaised(Object sender, int rockIndex)
        {
            DoBurstLight(_environmentLight, _caveSettings.BeamLightColor);
        }

        private void OnGlyphUnlocked(Object sender, GlyphSetup glyphSetup)
        {
            DoBurstLight(_environmentLight, _caveSettings.GlyphLightColor);
        }

        private void OnTiltBrushUnlocked(Object sender, GlyphSetup glyphSetup)
        {
            _tiltBrushesUnlocked++;

            // Only the first unlock is reported; later unlocks just increment the counter.
            if (_tiltBrushesUnlocked == 1)
            {
                FireBaseManager.Instance.TriggerEvent("SCRIBBLE_FOUND");
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnStartNextPhase(Object sender)
        {
            _caveAnimator.SetTrigger("tCollapse");
        }

        /// <summary>
        /// Completing and killing the light's running tweens first stops bursts from overlapping.
        /// Each tween goes to its target over one second and yoyos back, so a burst lasts two
        /// seconds. Both use the light as id so the next DOKill finds them.
        /// </summary>
        void DoBurstLight(Light lit, Color col)
        {
            lit.DOKill(true);
            lit.DOColor(col, 1.0f).SetLoops(2, LoopType.Yoyo).SetId(lit);
            lit.DOIntensity(_caveSettings.BurstLightIntensity, 1.0f).SetLoops(2, LoopType.Yoyo).SetId(lit);
        }

        public Light GetEnvironmentLight()
        {
            return _environmentLight;
        }

        [ContextMenu("Start Glitch")]
        public void StartGlitch()
        {
            _cameraGlitchTransition.StartGlitch();
        }
    }
}
