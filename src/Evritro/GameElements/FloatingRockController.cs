/*
 * Drives the magic-rock sequence: each raise event shakes the next rock, lifts it, then leaves it
 * bobbing and spinning, and once three rocks have finished, a trigger collider opens for gazing.
 * Colliders tagged "Gaze" inside that trigger push a gaze phase from 0 toward 1, and when nothing
 * gazes the phase falls back. That phase sets spin speed, particle rates and loop-audio pitch, and
 * it is raised as an event each frame. Above 0.99 the rocks fly along a waypoint path and a
 * transition event fires; in multiplayer the request goes through the local networked player
 * instead. _rockIndex is the shared cursor into _magicRocks, and only ActivateRocksCoroutine
 * advances it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    public class FloatingRockController : MonoBehaviour
    {
        [Header("Listen Events")] 
        [SerializeField] private GameEvent _onRaiseMagicRock;
        [SerializeField] private GameEvent _onRaiseRemoteTransitionRequest;

        [Header("Raise Events")] 
        [SerializeField] private GameEventInt _onMagicRockRaised;
        [SerializeField] private GameEventFloat _onMagicRockGaze;
        [SerializeField] private GameEvent _requestTransitionToUniverse1;

        [Header("Rocks")] 
        [SerializeField] private Transform _rockGroup;
        [SerializeField] private MagicRock[] _magicRocks;

        [Header("1 - Shake in the ground")] 
        [SerializeField] private float _shakeStrength = 0.1f;
        [SerializeField] private float _shakeDuration = 1.0f;
        [SerializeField] private ParticleSystem _disturbParticleSystemPrefab;
        
        [Header("2 - Raise into the sky")]
        [SerializeField] private float _raiseHeight = 1.0f;
        [SerializeField] private float _raiseDuration = 1.0f;
        [SerializeField] private ParticleSystem _unearthParticleSystemPrefab;
        [SerializeField] private TrailRenderer _rockTrailRendererPrefab;
        [SerializeField] private Ease _raiseEasing;
        
        [Header("2 - Hovar without flapping")]
        [SerializeField] private Ease _floatEasing;
        [SerializeField] private float _floatAmplitude = 0.5f;
        [SerializeField] private float _floatFrequency = 1.0f;
        [SerializeField, ColorUsage(true, true)] private Color _rockEmissionColor = Color.green;

        [Header("3 - Gaze stuff")] 
        [SerializeField] private TrailRenderer _torusTrail;
        [SerializeField] private Collider _gazeCollider;
        [SerializeField] private float _gazeAcceleration = 0.01f;
        [SerializeField] private float _gazeDeceleration = -0.5f;
        [SerializeField] private float _gazeSpinSpeedMax = 900;
        [SerializeField] private AnimationCurve _gazeSpinSpeedCurve;
        [SerializeField] private float _gazeDebrisEmissionMax = 100;
        [SerializeField] private float _gazeSwirlsEmissionMax = 100;
        [SerializeField] private SolrivexWaypoint _laserWaypoint;
        [SerializeField] private ParticleSystem _gazeMainParticleSystem;
        [SerializeField] private ParticleSystem _gazeDebrisParticleSystem;
        [SerializeField] private ParticleSystem _gazeSwirlsParticleSystem;

        [Header("Sound stuff")] 
        [SerializeField] private AudioSource _raiseRockAudioSource;
        [SerializeField] private Vector2 _gazeLoopAudioPitchRange = new Vector3(0.5f, 1.5f);
        [SerializeField] private AudioSource _gazeLoopAudioSource;
        [SerializeField] private Vector2 _laserStateChangeAudioSourceVolumeRange = new Vector3(0.75f, 1.5f);
        [SerializeField] private AudioSource _laserStateChangeAudioSource;
        [SerializeField] private AudioSource _beamActivatedAudioSource;
	    
        /// <summary>
        /// Index of the next rock to raise; it equals _magicRocks.Length once every rock has been
        /// started, which RocksCompleted and GetCurrentRock test.
        /// </summary>
        private int _rockIndex = 0;
	    
        /// <summary>
        /// Rocks that have finished rising, in finish order; the count gates the gaze trigger and
        /// scales the laser volume.
        /// </summary>
        private List<Transform> _activeRocks;

        private float _gazePhase = 0;
        private bool _gazing = false;
        private float _gazeSpinSpeed;

        /// <summary>
        /// Distinct "Gaze" colliders currently inside the trigger; _gazing is true whenever this
        /// list is non-empty.
        /// </summary>
        private List<Collider> _gazeList;
        private ParticleSystem.EmissionModule _gazeDebrisEmission;
        private ParticleSystem.EmissionModule _gazeSwirlsEmission;

        /// <summary>
        /// Records whether the loop audio was faded in, so fade tweens start only when the gaze
        /// state changes, not every frame.
        /// </summary>
        private bool _gazeLoopAudioPlaying;
        
        // could do this with an FSM but its overkill

        public bool RocksCompleted => _rockIndex >= _magicRocks.Length;

        private void Awake()
        {
	        _gazeLoopAudioSource.volume = 0;
            _torusTrail.emitting = false;
            _gazeList = new List<Collider>();
            _gazeCollider.isTrigger = true;
            // Gaze detection stays off until three rocks float; ActivateRockCoroutine turns it on.
            _gazeCollider.enabled = false;
            _activeRocks = new List<Transform>();

            for(int i = 0; i < _magicRocks.Length; i++)
            {
	            Transform t = _magicRocks[i].RockTransform;
	            _magicRocks[i].RockMaterial = t.GetComponent<MeshRenderer>().material;
	            // Particle systems are parented to this controller at the rock's resting pose, so
	            // they stay on the ground when the rock rises.
	            _magicRocks[i].DisturbParticleSystem = Instantiate(_disturbParticleSystemPrefab, t.position, t.rotation, transform);
	            _magicRocks[i].UnearthParticleSystem = Instantiate(_unearthParticleSystemPrefab, t.position, t.rotation, transform);
            }

            // EmissionModule is a handle; setting rateOverTime on these stored copies still
            // changes the particle systems.
            _gazeDebrisEmission = _gazeDebrisParticleSystem.emission;
            _gazeSwirlsEmission = _gazeSwirlsParticleSystem.emission;
        }

        private void OnEnable()
        {
            _onRaiseMagicRock.AddAction(this, OnRaiseMagicRock);
            _onRaiseRemoteTransitionRequest.AddAction(this, OnRemoteTransitionRequest);
        }

        private void OnDisable()
        {
            _onRaiseMagicRock.RemoveAction(this, OnRaiseMagicRock);
            _onRaiseRemoteTransitionRequest.RemoveAction(this, OnRemoteTransitionRequest);
        }

        private void Update()
        {
            if(_gazeCollider.enabled)
            {
                // With the default values, gazing adds 0.01 per second, so 0 to 1 takes about 100
                // s; with no gaze, -0.5 drains the phase from 1 to 0 in 2 s.
                _gazePhase += Time.deltaTime * (_gazing ? _gazeAcceleration : _gazeDeceleration);
                _gazePhase = Mathf.Clamp01(_gazePhase);
                _gazeLoopAudioSource.pitch = Mathf.Lerp(_gazeLoopAudioPitchRange.x, _gazeLoopAudioPitchRange.y, _gazePhase);

                // Spin speed in degrees per second, applied to _rockGroup at the end of Update.
                _gazeSpinSpeed = _gazeSpinSpeedCurve.Evaluate(_gazePhase) * _gazeSpinSpeedMax;

                _onMagicRockGaze.Raise(this, _gazePhase);

                _gazeDebrisEmission.rateOverTime = _gazePhase * _gazeDebrisEmissionMax;
                _gazeSwirlsEmission.rateOverTime = _gazePhase * _gazeSwirlsEmissionMax;

                // In single player, RequestNextScene disables the gaze collider, so this block
                // stops running after the first completion.
                if(_gazePhase > 0.99f)
                {
	                GazeCompleted();
                }
            }

            if(_gazing)
            {
                // Runs once at each start of gazing: it kills any fade-out in progress along with
                // its Stop callback, replays the source if that fade already stopped it, then
                // fades it up to 1.
                if(!_gazeLoopAudioPlaying)
                {
	                _gazeLoopAudioSource.DOKill();
	                if(!_gazeLoopAudioSource.isPlaying)
	                {
		                _gazeLoopAudioSource.Play();
	                }
	                _gazeLoopAudioSource.DOFade(1, 0.5f).SetId(_gazeLoopAudioSource);
	                
	                _gazeLoopAudioPlaying = true;
                }
                
            }
            else
            {
	            if(_gazeLoopAudioPlaying)
	            {
		            _gazeLoopAudioPlaying = false;
		            
		            _gazeLoopAudioSource.DOKill();
		            // The source stops only after the one-second fade ends; gazing again within
		            // that second kills this tween before Stop runs.
		            _gazeLoopAudioSource.DOFade(0, 1).SetId(_gazeLoopAudioSource).OnComplete(()=>
		            {
                        _gazeLoopAudioSource.Stop();
		            });
	            }
	            
            }
            
            // Runs every frame, so the group keeps its last computed speed while the gaze collider
            // is disabled.
            _rockGroup.Rotate(new Vector3(0, _gazeSpinSpeed, 0) * Time.deltaTime);
        }

        private void GazeCompleted()
        {
	        // In multiplayer this controller changes no state here; it only sends the local
	        // player's transition command.
	        if(EvritroNetworkManager.MultiPlayerActive)
	        {
		        EvritroNetworkManager.Instance.LocalPlayer.CallCmdRequestTransitionToUniverse1();
		        return;
	        }
	        
	        RequestNextScene();
        }

        private void RequestNextScene()
        {
	        _gazeCollider.enabled = false;
	        _gazeList.Clear();
	        _gazing = false;
	        _gazeMainParticleSystem.Stop();
	        
	        // Set above the top of the rock-raise volume range: with the default y of 1.5 this
	        // gives 2.25.
	        _laserStateChangeAudioSource.volume = _laserStateChangeAudioSourceVolumeRange.y * 1.5f;
	        _laserStateChangeAudioSource.Play();
	        
	        _beamActivatedAudioSource.Play();
	        
	        Vector3[] wayPoints = _laserWaypoint.GetPath();

	        for(int i = 0; i < _magicRocks.Length; i++)
	        {
		        Transform t = _magicRocks[i].RockTransform;
		        
		        // Every rock, raised or not, flies the linear waypoint path in 3 s and is hidden
		        // at the end. Its earlier float and spin loops are killed first.
		        t.DOKill();
		        // The path takes 3 s; the transition event below is raised right after the tweens
		        // start, so listeners react while the rocks are still moving.
		        t.DOPath(wayPoints, 3, PathType.Linear, PathMode.Full3D, 10).SetEase(Ease.InSine).OnComplete(()=>
		        {
			        t.gameObject.SetActive(false);
		        });
	        }
	        
	        _requestTransitionToUniverse1.Raise(this);
        }

        private void OnTriggerEnter(Collider other)
        {
            if(!other.CompareTag("Gaze"))
            {
                return;
            }

            // Each collider is kept once, so a repeated enter does not inflate the gazer count.
            if(!_gazeList.Contains(other))
            {
                _gazeList.Add(other);
            }

            _gazing = _gazeList.Count > 0;

            if(_gazing)
            {
                if(!_gazeMainParticleSystem.isPlaying || _gazeMainParticleSystem.isStopped)
                {
                    _gazeMainParticleSystem.Play();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if(!other.CompareTag("Gaze"))
            {
                return;
            }

            if(_gazeList.Contains(other))
            {
                _gazeList.Remove(other);
            }

            _gazing = _gazeList.Count > 0;

            // The main particles stop only when the last gazer leaves.
            if(!_gazing && _gazeMainParticleSystem.isPlaying)
            {
                _gazeMainParticleSystem.Stop();
            }
        }

        /// <summary> Exposed as we cycle through the rocks on pressing space first </summary>
        public Transform GetCurrentRock()
        {
            return _rockIndex >= _magicRocks.Length ? null : _magicRocks[_rockIndex].RockTransform;
        }

        private void OnRaiseMagicRock(UnityEngine.Object sender)
        {
            // Each raise event starts exactly one rock.
            StartCoroutine(ActivateRocksCoroutine(1));
        }
        
        private void OnRemoteTransitionRequest(UnityEngine.Object obj)
        {
	        RequestNextScene();
        }
        
        public IEnumerator ActivateRocksCoroutine(int numberOfRocksToActivateAtOnce)
        {
        	if(_rockIndex > _magicRocks.Length)
	        {
		        yield break;
	        }
        	
            // Keeps the request within the rocks not yet started: with 3 rocks and _rockIndex 2, a
            // request for 2 becomes 1, and when none remain it becomes 0 and nothing starts.
            numberOfRocksToActivateAtOnce = Mathf.Clamp(numberOfRocksToActivateAtOnce, 0, _magicRocks.Length - _rockIndex);

            for(int i = 0; i < numberOfRocksToActivateAtOnce; i++)
            {
                // The post-increment hands each coroutine its own index and advances the shared
                // cursor at once.
                StartCoroutine(ActivateRockCoroutine(_rockIndex++));
            }

            // Covers the shake and raise tweens, after which ActivateRockCoroutine adds each rock
            // to _activeRocks; the extra 0.1 s is slack.
            yield return new WaitForSeconds(_shakeDuration + _raiseDuration + 0.1f);

            _onMagicRockRaised.Raise(this, _activeRocks.Count);

            //update laser beam volume
            float volPhase = (float)_activeRocks.Count / _magicRocks.Length;
            // Example with defaults: 2 of 3 rocks active gives volPhase 0.667, so the volume is
            // 0.75 + 0.667 × 0.75 = 1.25.
            _laserStateChangeAudioSource.volume = Mathf.Lerp(_laserStateChangeAudioSourceVolumeRange.x, _laserStateChangeAudioSourceVolumeRange.y, volPhase);
            _laserStateChangeAudioSource.Play();
        }

        private IEnumerator ActivateRockCoroutine(int rockIndex)
        {
            MagicRock magicRock = _magicRocks[rockIndex];
            Transform t = magicRock.RockTransform;

            // The 3 s emission fade runs alongside the shake and raise rather than blocking them.
            magicRock.RockMaterial.DOColor(_rockEmissionColor, "_EmissionColor", 3);
            magicRock.DisturbParticleSystem.Play();
            // Each yield waits for its tween, so the shake, raise and float run in strict order
            // for each rock.
            yield return t.DOShakeScale(_shakeDuration, _shakeStrength).WaitForCompletion();

            magicRock.DisturbParticleSystem.Stop();

            Instantiate(_rockTrailRendererPrefab, t.position, t.rotation, t);
            _raiseRockAudioSource.transform.position = magicRock.RockTransform.position;
            _raiseRockAudioSource.Play();
            magicRock.UnearthParticleSystem.Play();
            // The target height is read once, at start: the current local y plus _raiseHeight.
            yield return t.DOLocalMoveY(t.localPosition.y + _raiseHeight, _raiseDuration).SetEase(_raiseEasing).WaitForCompletion();

            // With loops of -1 these two tweens run until RequestNextScene kills them; each Yoyo
            // leg up or down lasts _floatFrequency seconds.
            t.DOLocalMoveY(t.localPosition.y + _floatAmplitude, _floatFrequency).SetLoops(-1, LoopType.Yoyo).SetEase(_floatEasing);
            t.DOLocalRotate(new Vector3(0, 360, 0), 1, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);

            _activeRocks.Add(t);
            yield return new WaitForSeconds(1f);

            // After a further second, the third and any later rock to finish resets the gaze phase
            // and enables the trigger.
            if(_activeRocks.Count >= 3)
            {
                _gazePhase = 0;
                _gazeCollider.enabled = true;
            }

            yield return null;
        }

        /// <summary>
        /// Serializable so the rock transforms can be assigned in the inspector; the material and
        /// both particle systems are filled in Awake.
        /// </summary>
        [Serializable]
        public class MagicRock
        {
            [SerializeField] private Transform _rockTransform;

            public Transform RockTransform => _rockTransform;

            public Material RockMaterial { get; set; }

            public ParticleSystem DisturbParticleSystem { get; set; }

            public ParticleSystem UnearthParticleSystem { get; set; }
        }
    }
}
