/*
 * Runs a timed AR sequence. StartWormholeScenario schedules, by Invoke, the light-beam moves,
 * shard particles, lasers and gazelles. At startWormholeSequence it starts a chain of coroutines,
 * speed-up then warping then warp-out, that raises OnWormholeInWarp and then OnWormholeComplete.
 * SetARManager and SetARSceneSetup must be called first, since the start reads the camera and cave
 * environment from them. Update drives the roadway and lens flare from curves and decays an audio
 * pulse that OnBeat resets to 1. LateUpdate eases this object toward the camera.
 */
using System;
using System.Collections;
using Evritro;
using Evritro.AR;
using Evritro.Audio;
using Evritro.VisualEffects;
using UnityEngine;

public class WormholeScenario : MonoBehaviour
{
    /// <summary>
    /// Property IDs are looked up once, so the per-frame Set calls skip the string lookup.
    /// </summary>
    private static readonly int OpacityPropertyId = Shader.PropertyToID("_Opacity");
    private static readonly int ClosePropertyId = Shader.PropertyToID("_Close");
    private static readonly int TransitionPropertyID = Shader.PropertyToID("_Transition");
    private static readonly int DestinationBlendPropertyId = Shader.PropertyToID("_DestinationBlend");
    private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
    private static readonly int MainTexIndex = Shader.PropertyToID("_MainTex");
    private static readonly int BackgroundTexIndex = Shader.PropertyToID("_BackgroundTex");
    private static readonly int PulsePropertyId = Shader.PropertyToID("_AudioPulse");

    /// <summary>
    /// Both are invoked directly, without a null check, so a listener must be attached before they
    /// fire.
    /// </summary>
    public Action OnWormholeInWarp;
    public Action OnWormholeComplete;

    [Header("Dependencies")]
    [SerializeField]
    private GameObject roadWay;
    [SerializeField]
    private GameObject glowPlane;
    [SerializeField]
    private GameObject seeThroughObject;
    [SerializeField]
    private WormholeLasers wormholeLasers;
    [SerializeField]
    private ParticleSystem warpParticlesA;
    [SerializeField]
    private ParticleSystem warpParticlesB;
    [SerializeField]
    private ParticleSystem shardParticlesIntro;
    [SerializeField]
    private ParticleSystem shardParticlesC;
    [SerializeField]
    private ParticleSystem shardParticlesD;
    [SerializeField]
    private WalkForward walkingGazelle;
    [SerializeField]
    private WalkForward hoppingGazelleFromLeft;
    [SerializeField]
    private WalkForward hoppingGazelleFromRight;

    /// <summary>
    /// All start times are seconds after StartWormholeScenario. The defaults run: beam to center 5,
    /// beam split 15, roadway shards 17, beam downscale 20, lasers 20.2, warp 28.
    /// </summary>
    [Header("Timings (Roadway)")]
    [SerializeField]
    private float startLightBeamMoveToCenter = 5f;
    [SerializeField]
    private float startLightBeamToGlowPlane = 15f;
    [SerializeField]
    private float startLightBeamDownscale = 20f;
    [SerializeField]
    private float startRoadwayShardParticles = 17f;
    [SerializeField]
    private float startLaserSequence = 20.2f;

    /// <summary>
    /// Sampled by _animationTime; the value, negated, becomes the roadway's local z.
    /// </summary>
    [SerializeField]
    private AnimationCurve portalXMovement;
    [SerializeField]
    private AnimationCurve lensFlareBrightness;

    [Header("Timings (Warp)")]
    [SerializeField]
    private float startWormholeSequence = 28f;
    [SerializeField]
    private float warpSpeedUpDuration = 10f;
    /// <summary>
    /// Sampled by speed-up progress in 0..1; the result blends particle length scale from 1 to 20
    /// and emission rate from 5 to 150.
    /// </summary>
    [SerializeField]
    private AnimationCurve warpSpeedUpParticleLength;
    [SerializeField]
    private float warpingDuration = 10f;
    [SerializeField]
    private float warpOutDuration = 5f;
    /// <summary>
    /// Sampled by warp-out progress; the result sets trail length from 0 to 100 and, through its
    /// square root, the background cube's opacity near the end.
    /// </summary>
    [SerializeField]
    private AnimationCurve warpOutTrailLength;

    [Header("Timings (Warp)")]
    [SerializeField]
    private float startGazelleWalking = 21;
    [SerializeField]
    private float startGazelleHoppingFromLeft = 22;
    [SerializeField]
    private float startGazelleHoppingFromRight = 24.5f;

    [Header("Audio")]
    [SerializeField]
    private AnimationCurve beatPulse;
    [SerializeField]
    private float beatPulseSpeed = 0.25f;
    /// <summary>
    /// Starts far below zero, but Update clamps it to 0 on the first frame. OnBeat sets it to 1 and
    /// it drops by 4 per second, so a pulse fades out in 0.25 s.
    /// </summary>
    private float _audioPulse = float.MinValue;
    
    private ARManager _arManager;
    private ARSceneSetup _arSceneSetup;
    private GameObject _cavePlatform;
    private GenerateARCameraFeed _arCameraFeed;
    private WormHole _wormhole;
    private LensFlare _lensFlare;
    private Camera _camera;
    private float _animationTime;
    /// <summary>
    /// Set when the wormhole is reached; from then on Update moves the background cube to the
    /// camera.
    /// </summary>
    private bool _cubeBackgroundActive;
    private GameObject _lightBeams;
    private GameObject _lightBeam;
    private GameObject _lightBeamCopy;
    private Material _seeThroughMaterial;
    private Material _particleWarpMaterial;
    private Material _shardMaterial;
    private Material _glowPlaneMaterial;
    private Material _cavePlatformMaterial;
    private bool _startAnim;
    private bool _followTarget;

    private void Awake()
    {
        if (!roadWay)
        {
            Debug.LogError("WormholeScenario:Start: No roadway object found!");
        }

        _wormhole = GetComponentInChildren<WormHole>();
        if (!_wormhole)
        {
            Debug.LogError("WormholeScenario:Start: No wormhole script found in children!");
        }

        _arCameraFeed = GetComponentInChildren<GenerateARCameraFeed>();
        if (!_arCameraFeed)
        {
            Debug.LogError("WormholeScenario:Start: No GenerateARCameraFeed script found in children!");
        }

        if (!seeThroughObject)
        {
            Debug.LogError("WormholeScenario:Start: No see through object found!");
        }

        if (!warpParticlesA)
        {
            Debug.LogError("WormholeScenario:Start: No warpParticlesA found!");
        }

        if (!warpParticlesB)
        {
            Debug.LogError("WormholeScenario:Start: No warpParticlesB found!");
        }

        if (!shardParticlesIntro)
        {
            Debug.LogError("WormholeScenario:Start: No shard particles intro found!");
        }

        if (!shardParticlesC)
        {
            Debug.LogError("WormholeScenario:Start: No shard particles C found!");
        }

        if (!shardParticlesD)
        {
            Debug.LogError("WormholeScenario:Start: No shard particles D found!");
        }

        // Shared materials are changed in place, so these settings reach every renderer using
        // them; the glow plane instead gets its own instance.
        _seeThroughMaterial = seeThroughObject.GetComponent<MeshRenderer>().sharedMaterial;
        _particleWarpMaterial = warpParticlesA.GetComponent<ParticleSystemRenderer>().sharedMaterial;
        _shardMaterial = shardParticlesC.GetComponent<ParticleSystemRenderer>().sharedMaterial;
        _glowPlaneMaterial = glowPlane.GetComponent<SpriteRenderer>().material;
        // Initial state: no warp transition and Close at 1. LightBeamToGlowPlane later eases Close
        // toward 0, and Warping raises it back to 1.
        _particleWarpMaterial.SetFloat(TransitionPropertyID, 0);
        _glowPlaneMaterial.SetFloat(ClosePropertyId, 1);
        // The listener is registered from Awake until OnDestroy, so beats are handled even before
        // the scenario starts.
        BeatNotification.AddListener(OnBeat);
    }

    private void Start()
    {
        // Pushes the roadway 300 units back on local z; once started, Update sets z from
        // portalXMovement each frame.
        roadWay.transform.localPosition += Vector3.forward * -300;
    }

    private void OnDestroy()
    {
        BeatNotification.RemoveListener(OnBeat);
    }

    [ContextMenu("StartWormholeScenario")]
    public void StartWormholeScenario()
    {
        StartWormholeScenario(Time.time);
    }
    

    public void StartWormholeScenario(float currentTime)
    {
        // Reads from _arManager and _arSceneSetup, so both setters must already have run.
        _camera = _arManager.GetActiveCamera();
        _lensFlare = _arSceneSetup.CaveEnvironment.BeamLensFlare;
        _lightBeam = _arSceneSetup.CaveEnvironment.LaserBeam;
        _cavePlatform = _arSceneSetup.CaveEnvironment.CavePlatform;
        _cavePlatformMaterial = _cavePlatform.GetComponent<MeshRenderer>().material;
        _animationTime = 0f;
        _startAnim = true;
        shardParticlesIntro.Play();
        // The same camera feed texture is used by the see-through object and as the shard
        // background.
        Texture cameraFeed = _arCameraFeed.GetCameraFeed();
        _seeThroughMaterial.SetTexture(MainTexIndex, cameraFeed);
        _shardMaterial.SetTexture(BackgroundTexIndex, cameraFeed);

        //Time scenario
        Invoke("StartLightBeamMoveToCenter", startLightBeamMoveToCenter);
        Invoke(nameof(StartLightBeamToGlowPlaneSequence), startLightBeamToGlowPlane);
        Invoke(nameof(StartLightBeamDownscale), startLightBeamDownscale);
        Invoke(nameof(StartRoadwayShardParticles), startRoadwayShardParticles);
        Invoke(nameof(StartLaserParticles), startLaserSequence);
        Invoke(nameof(StartWormholeSequence), startWormholeSequence);
        Invoke(nameof(StartWalkingGazelle), startGazelleWalking);
        Invoke(nameof(StartHoppingLeftGazelle), startGazelleHoppingFromLeft);
        Invoke(nameof(StartHoppingRightGazelle), startGazelleHoppingFromRight);

        _followTarget = true;
        // Snaps to the camera once; LateUpdate then eases toward it.
        transform.position = _camera.transform.position;
    }

    private void Update()
    {
        if (!_startAnim)
        {
            return;
        }
        
        _audioPulse = Mathf.Clamp01(_audioPulse - Time.deltaTime * 4);
        _glowPlaneMaterial.SetFloat(PulsePropertyId, _audioPulse);

        // Example: if portalXMovement gives 300 at time 0, the roadway sits at z = -300.
        if (_animationTime >= 0)
        {
            Vector3 pos = roadWay.transform.localPosition;
            pos.z = -portalXMovement.Evaluate(_animationTime);
            roadWay.transform.localPosition = pos;
            _lensFlare.brightness = lensFlareBrightness.Evaluate(_animationTime);
            _animationTime += Time.deltaTime;
        }

        if (_cubeBackgroundActive)
        {
            GetWormhole().GetBackgroundCube().transform.position = _camera.transform.position * 1;
        }
    }

    private void LateUpdate()
    {
        if (_followTarget)
        {
            // Lerp by deltaTime covers that fraction of the remaining gap each frame (about 1/60
            // at 60 fps), so the object trails the camera smoothly.
            transform.position = Vector3.Lerp(transform.position, _camera.transform.position, Time.deltaTime);
        }
    }

    private void StartLightBeamMoveToCenter()
    {
        // New empty parent under this object; the beam is reparented with its world pose kept.
        _lightBeams = new GameObject();
        _lightBeams.name = "Light Beams";
        _lightBeams.transform.SetParent(transform, false);
        _lightBeam.transform.SetParent(_lightBeams.transform, true);
        StartCoroutine(MoveLightbeamToCenterRoadway());
    }

    private void StartLightBeamToGlowPlaneSequence()
    {
        StartCoroutine(LightBeamToGlowPlane());
    }

    private void StartLightBeamDownscale()
    {
        // _lightBeamCopy only exists after LightBeamToGlowPlane has run, so this step must be
        // scheduled after startLightBeamToGlowPlane; the defaults are 15 s and 20 s.
        _lightBeam.GetComponent<LaserBeamLevelController>().DeactivateLaserBeam();
        _lightBeamCopy.GetComponent<LaserBeamLevelController>().DeactivateLaserBeam();
    }

    private void StartRoadwayShardParticles()
    {
        shardParticlesC.Play();
    }

    private void StartLaserParticles()
    {
        shardParticlesD.Play();
        wormholeLasers.StartSequence(_arManager, _arSceneSetup.Universe1Environment);
    }

    private void StartWormholeSequence()
    {
        // Turns on background-cube tracking before the speed-up begins.
        OnWormholeReached();
        StartCoroutine(StartWarpSpeedUp());
    }

    private void StartWalkingGazelle()
    {
        walkingGazelle.Activate();
    }

    private void StartHoppingLeftGazelle()
    {
        hoppingGazelleFromLeft.Activate();
    }

    private void StartHoppingRightGazelle()
    {
        hoppingGazelleFromRight.Activate();
    }

    public void OnBeat(BeatType type)
    {
        // BeatType is used as flags. Any beat carrying a Strong bit, the first beat of each bar,
        // also pulses the lasers.
        if((type & BeatType.Strong) > 0)
        {
            wormholeLasers.AudioPulse();
        }

        // Every beat carries Beat, whatever other flags it has, so each one pulses the glow plane.
        if (type.Contains(BeatType.Beat))
        {
            AudioPulse();
        }
    }

    private void AudioPulse()
    {
        _audioPulse = 1;
    }

    public WormHole GetWormhole()
    {
        return _wormhole;
    }

    /// <summary>
    /// The active camera is cached here as well as on start.
    /// </summary>
    public void SetARManager(ARManager arManager)
    {
        _arManager = arManager;
        _camera = arManager.GetActiveCamera();
    }

    public void SetARSceneSetup(ARSceneSetup sceneSetup)
    {
        _arSceneSetup = sceneSetup;
    }

    private void OnWormholeReached()
    {
        _cubeBackgroundActive = true;
    }

    private IEnumerator MoveLightbeamToCenterRoadway()
    {
        // Moves the beam's local x from where it was to 0 over 3 seconds. Lerp clamps its factor,
        // so an overshoot of progress past 1 still ends at 0.
        float startPosition = _lightBeam.transform.localPosition.x;
        float progress = 0.0f;
        while (progress < 1.0f)
        {
            progress += Time.deltaTime / 3;
            Vector3 position = _lightBeam.transform.localPosition;

            position.x = Mathf.Lerp(startPosition, 0, progress);

            _lightBeam.transform.localPosition = position;
            yield return null;
        }
    }

    private IEnumerator LightBeamToGlowPlane()
    {
        // Duplicate under the same parent, keeping world pose, at level 3 and with its first child
        // hidden. The lens flare moves under this object.
        _lightBeamCopy =
            Instantiate(_lightBeam, _lightBeam.transform.parent, true);
        _lightBeamCopy.GetComponent<LaserBeamLevelController>().SetLaserBeamLevel(3, true);
        _lightBeamCopy.transform.GetChild(0).gameObject.SetActive(false);
        _lensFlare.transform.SetParent(transform, true);

        Vector3 beamPos = _lightBeamCopy.transform.localPosition;
        float progress = 0;
        // Over 5 seconds both beams take y and z from the copy's start position and ease out to x
        // = +1.5 and -1.5.
        while (progress < 1.0f)
        {
            progress += Time.deltaTime / 5;
            Vector3 pos = beamPos;
            pos.x = Mathf.SmoothStep(0, 1.5f, progress);
            _lightBeam.transform.localPosition = pos;

            pos = beamPos;
            pos.x = -Mathf.SmoothStep(0, 1.5f, progress);
            _lightBeamCopy.transform.localPosition = pos;
            
            // Close eases from 1 to 0; at progress 0.5 it is 0.5.
            _glowPlaneMaterial.SetFloat(ClosePropertyId, Mathf.SmoothStep(0, 1, 1 - progress));

            yield return null;
        }
    }

    /// <summary>
    /// Over warpSpeedUpDuration, simulation speed eases from 0.2 to 1, and the curve value drives
    /// length and emission rate, before Warping starts.
    /// </summary>
    private IEnumerator StartWarpSpeedUp()
    {
        warpParticlesA.Play();
        warpParticlesB.Play();
        
        float progress = 0;
        while (progress < 1)
        {
            progress += Time.deltaTime/warpSpeedUpDuration;
            float animate = warpSpeedUpParticleLength.Evaluate(progress);
            ParticleSystem[] systems = { warpParticlesA, warpParticlesB };

            for (int i = 0; i < systems.Length; i++)
            {
                var particleSystemMain = systems[i].main;
                particleSystemMain.simulationSpeed = Mathf.SmoothStep(0.2f, 1.0f, progress);
                var particleRenderer = systems[i].GetComponent<ParticleSystemRenderer>();
            
                particleRenderer.lengthScale = Mathf.Lerp(1, 20, animate);

                var emission = systems[i].emission;
                emission.rateOverTime = Mathf.Lerp(5, 150, animate);
            }
            

            yield return null;
        }

        // Waiting on the nested coroutine chains the phases in order.
        yield return StartCoroutine(Warping());
    }

    private IEnumerator Warping()
    {
        float progress = 0;
        while (progress < 1)
        {
            progress += Time.deltaTime/warpingDuration;
            // Cube opacity rises linearly from 0 to 1, while Close reaches 1 at progress 1/1.8 ≈
            // 0.56, about 5.6 s of the default 10.
            _wormhole.GetBackgroundCubeMaterial().SetFloat(OpacityPropertyId, Mathf.Lerp(0,1,progress));
            _glowPlaneMaterial.SetFloat(ClosePropertyId, Mathf.Clamp01(progress * 1.8f));

            yield return null;
        }

        // After warping, the glow plane and the roadway and laser shards are turned off before
        // OnWormholeInWarp fires.
        glowPlane.SetActive(false);
        shardParticlesC.Stop();
        shardParticlesD.Stop();
        OnWormholeInWarp.Invoke();
        yield return StartCoroutine(WarpOut());
    }

    private IEnumerator WarpOut()
    {
        float progress = 0;
        while (progress < 1)
        {
            progress += Time.deltaTime/warpOutDuration;
            float animate = warpOutTrailLength.Evaluate(progress);
            ParticleSystem[] systems = { warpParticlesA, warpParticlesB };

            for (int i = 0; i < systems.Length; i++)
            {
                var particleRenderer = systems[i].GetComponent<ParticleSystemRenderer>();

                particleRenderer.lengthScale = Mathf.Lerp(0, 100, animate);
            }

            // Transition follows progress squared, so it stays at 0.25 when halfway.
            _particleWarpMaterial.SetFloat(TransitionPropertyID, Mathf.Pow(progress,2));
            // DestinationBlend stays 0 until progress 0.25, then rises to 1 at progress 0.25 +
            // 1/1.5 ≈ 0.92.
            GetWormhole().GetBackgroundCubeMaterial().SetFloat(DestinationBlendPropertyId,  Mathf.Lerp(0,1, Mathf.Clamp01((progress - 0.25f)*1.5f)));
            // In the last tenth, the cave platform's alpha climbs from 0 to 1; at progress 0.95 it
            // is 0.5.
            if(progress > 0.9f)
            {
                GetWormhole().GetBackgroundCubeMaterial().SetFloat(OpacityPropertyId, Mathf.Sqrt(animate));
                Color color = _cavePlatformMaterial.GetColor(ColorPropertyId); 
                color.a = (progress - 0.9f)*(1/(1-0.9f));
                _cavePlatformMaterial.SetColor(ColorPropertyId, color);
            }
            

            yield return null;
        }

        // Fires once the warp-out has run its full duration.
        OnWormholeComplete.Invoke();
        yield return null;
    }

    /// <summary>
    /// Stops every coroutine and cancels the Invoke calls still scheduled.
    /// </summary>
    public void DebugSkip()
    {
        StopAllCoroutines();
        CancelInvoke();
        // Raises completion at once, without OnWormholeInWarp firing.
        OnWormholeComplete.Invoke();
    }
}
