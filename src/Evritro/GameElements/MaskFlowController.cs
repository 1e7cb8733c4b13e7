/*
 * Runs a staged reveal in which each spawned cave figure sends a particle along a curved path into
 * a target, and each arrival raises a mask reveal stage that dims a light and advances a shader
 * value. At stage eight a trail object appears, and the player must then gaze at or click the mask
 * until a phase value fills to one. Finishing the gaze plays three rock activations and a spin,
 * then requests a scene change that flies the trail object along a waypoint path. In multiplayer,
 * finishing and transitioning go through the local player's commands, and the remote events heard
 * here call the same handlers. Flags keep the finish and the transition from running twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using DG.Tweening;
using Temple.GameEvents;
using Evritro.GameElements.Solrivex;
using Evritro.Networking;

namespace Evritro.GameElements {
	public class MaskFlowController : MonoBehaviour {

		[SerializeField] MaskRockController _rockController = null;

		[Header("Listen Events")]
		[SerializeField] GameEventTransform _onCaveFigureSpawned = null;
		[SerializeField] GameEvent _onRaiseRemoteTransitionRequest = null;
		[SerializeField] GameEvent _onRaiseRemoteMaskGazeComplete = null;

		[Header("Raise Events")]
		[SerializeField] GameEvent _requestTransitionToUniverse1 = null;
		[SerializeField] GameEvent _raiseMaskGazeComplete = null;
		[SerializeField] GameEvent _raiseMaskGazeStartHaptic = null;
		[SerializeField] GameEvent _raiseMaskGazeCompleteHaptic = null;
		
		[Header("Effect stuff")]

		[SerializeField] ParticleSystem _toBeamParticlePrefab = null;
		[SerializeField] Transform _toBeamParticleTarget = null;
		[SerializeField] ParticleSystem _explodeParticlePrefab = null;
		[SerializeField] SolrivexWaypoint _beamWaypoint = null;
		[SerializeField] float _particleMoveSpeed = 3f;
		[SerializeField] Ease _particleMoveEase;

		[Header("Solrivex")]
		[SerializeField] SolrivexTrailController _solrivexTrailController = null;
		[SerializeField] ParticleSystem _solrivexTrailParticleSystem = null;
		[SerializeField] Transform _solrivexTransform = null;
		[SerializeField] float _solrivexIntoLaserStartDelay = 1f;
		[SerializeField] float _solrivexIntoLaserDuration = 2.5f;
		[SerializeField] Ease _solrivexIntoLaserMoveEase;
		[SerializeField] Ease _solrivexIntoLaserScaleEase;

		
		[Header("UngaBunga Mask")]
		[SerializeField] Renderer _maskRenderer = null;

		[Header("Mask Gaze")]
		[SerializeField] GazeTrigger _maskGazeTrigger = null;
		[SerializeField] ParticleSystem _gazeParticleSystem = null;
		[SerializeField] ParticleSystem _gazeAttractParticleSystem = null;
		[SerializeField] ParticleSystem _gazeCompleteParticleSystem = null;
		[SerializeField] AudioSource _audioMaskGazeComplete = null;
		[SerializeField] AudioSource _audioMaskUpdate = null;
		[SerializeField] float _maskGazePhaseSpeed = .1f;
		[SerializeField] Light _light;
		/// <summary>
		/// Full light intensity captured in Awake; every reveal stage lerps from this value toward
		/// zero.
		/// </summary>
		float _lightIntensity;

		readonly int _maskRevealShaderProperty = Shader.PropertyToID("_MaskReveal");
		readonly int _maskGazePhaseShaderProperty = Shader.PropertyToID("_GazePhase");
		Material _maskMaterial;
		bool _solrivexSpawned = false;
		/// <summary>
		/// Raised by one per particle arrival, so eight arrivals reach the full reveal.
		/// </summary>
		int _maskRevealStage = 0;
		/// <summary>
		/// Gaze fill kept between 0 and 1 and mirrored into the shader each frame.
		/// </summary>
		float _maskGazePhase = 0f;
		bool _gazeCompleted = false;
		bool _transitioningToNextScene = false;
		bool _gazing = false;
		/// <summary>
		/// Kept so GazeCompleted can stop the gaze loop when completion comes from a click or a
		/// remote event.
		/// </summary>
		Coroutine _gazeCoroutine = null;

		private void Awake () {
			_gazeParticleSystem.Stop();
			// Renderer.material gives a per-renderer instance, so the shader writes below change
			// only this mask.
			_maskMaterial = _maskRenderer.material;
			_lightIntensity = _light.intensity;
			this.SetMaskReveal(0, false);
			_maskRevealStage = 0;
			_maskGazeTrigger.Deactivate();
			SetMaskGazePhase(0);
			_gazeAttractParticleSystem.gameObject.SetActive(false);
		}

		private void OnEnable () {
			_onCaveFigureSpawned.AddAction(this, OnCaveFigureSpawned, false);
			_onRaiseRemoteTransitionRequest.AddAction(this, OnRemoteTransitionRequest);
			_onRaiseRemoteMaskGazeComplete.AddAction(this, OnRemoteMaskGazeComplete);
		}

		private void OnDisable () {
			_onCaveFigureSpawned.RemoveAction(this, OnCaveFigureSpawned);
			_onRaiseRemoteTransitionRequest.RemoveAction(this, OnRemoteTransitionRequest);
			_onRaiseRemoteMaskGazeComplete.RemoveAction(this, OnRemoteMaskGazeComplete);
			// OnClicked is subscribed in MaskGazingCoroutine rather than OnEnable, yet is removed
			// here as well in case the loop was still running.
			_maskGazeTrigger.OnClicked -= OnClickedGazeTrigger;
		}

		/// <summary>
		/// Maps a stage to a light level and a reveal value; for example, stage 4 tweens the light
		/// to half its start intensity and the reveal to 0.4, stage 7 gives 0.7, and stage 8 or
		/// more jumps to 1 with the light at zero.
		/// </summary>
		private void SetMaskReveal (int stage, bool tween = true) {
			if (stage == 1) {
				Analytics.FireBaseManager.Instance.TriggerEvent("ONE_GLYPH_ACTIVATED");
			}
			// Killing by id first stops a running light tween from fighting the new one when
			// particles arrive close together.
			DOTween.Kill(_light);
			_light.DOIntensity(Mathf.Lerp(_lightIntensity, 0, Mathf.Clamp01((float)stage/8f)), 0.2f).SetId(_light);
			// The coroutine sets _solrivexSpawned before its first yield, so later stages at eight
			// or above do not start a second spawn.
			if (stage >= 8 && !_solrivexSpawned) {
				StartCoroutine(SpawnSolrivexCoroutine());
			}
			float uvStage = stage >= 8 ? 1f : .1f * stage;
			DOTween.Kill("MaskRevealTween");
			if (tween) {
				// Starting from the current material value lets an interrupted reveal tween
				// continue smoothly instead of snapping.
				DOVirtual.Float(_maskMaterial.GetFloat(_maskRevealShaderProperty), uvStage, 1f, x => {
					_maskMaterial.SetFloat(_maskRevealShaderProperty, x);
				}).SetEase(Ease.OutSine).SetId("MaskRevealTween");
				_audioMaskUpdate.Play();
			}
			else _maskMaterial.SetFloat(_maskRevealShaderProperty, uvStage);
			
		}

		private void SetMaskGazePhase (float phase) {
			_maskMaterial.SetFloat(_maskGazePhaseShaderProperty, phase);
		}

		private void OnCaveFigureSpawned (UnityEngine.Object sender, Transform figure) {
			StartCoroutine(ToBeamParticleCoroutine(figure));
		}

		/// <summary>
		/// Timeline per figure: wait 1.5s, spawn one unit above the figure, rise two units over
		/// 2.5s, then arc into the target.
		/// </summary>
		private IEnumerator ToBeamParticleCoroutine (Transform figure) {
			yield return new WaitForSeconds(1.5f);

			var particles = Instantiate(_toBeamParticlePrefab, figure.TransformPoint(Vector3.up), figure.rotation, transform);
			particles.gameObject.name = $"{figure.gameObject.name}_{_toBeamParticlePrefab.gameObject.name}";
			var particleTrigger = particles.gameObject.GetComponent<GazeTrigger>();
			particleTrigger.Deactivate();
			var audio = particles.gameObject.GetComponent<AudioSource>();
			particles.transform.DOMoveY(figure.position.y + 2f, 2.5f).SetEase(Ease.Linear);
			yield return new WaitForSeconds(2.5f);
			if(audio != null) audio.Play();

			Vector3[] path = new Vector3[2];
			var particlesPos = particles.transform.position;
			path[1] = _toBeamParticleTarget.position;
			// The control point is the midpoint plus a random lift of 0.5 to 2 and up to one unit
			// sideways, so each particle takes a different arch.
			path[0] = particlesPos + ((path[1] - particlesPos) / 2) + new Vector3(Random.Range(-1f, 1f), Random.Range(.5f, 2f), Random.Range(-1f, 1f));
			// SetSpeedBased makes _particleMoveSpeed units per second rather than a duration.
			yield return particles.transform.DOPath(path, _particleMoveSpeed, PathType.CatmullRom, PathMode.Full3D).SetSpeedBased().SetEase(_particleMoveEase).WaitForCompletion();
			SetMaskReveal(++_maskRevealStage, true);
			var explode = Instantiate(_explodeParticlePrefab, particles.transform.position, particles.transform.rotation, transform);
			var main = particles.main;
			// With Destroy as the stop action, the Stop call after the shrink removes the particle
			// object once its particles finish.
			main.stopAction = ParticleSystemStopAction.Destroy;
			yield return particles.transform.DOScale(0, .25f).WaitForCompletion();
			particles.Stop();
		}

		private IEnumerator SpawnSolrivexCoroutine () {
			if (_solrivexSpawned) yield break;

			Analytics.FireBaseManager.Instance.TriggerEvent("SOLRIVEX_UNLOCKED");

			_solrivexTransform.gameObject.SetActive(true);
			_solrivexSpawned = true;
			// The trail must finish spawning before it is made visible.
			yield return StartCoroutine(_solrivexTrailController.SpawnTrailCoroutine(.75f));
			_solrivexTrailController.SetVisibility(true);
			yield return new WaitForSeconds(3f);
			_gazeCoroutine = StartCoroutine(MaskGazingCoroutine());
		}

		/// <summary>
		/// Phase rises by _maskGazePhaseSpeed per second while gazed at and falls while not; at the
		/// default 0.1 that is ten seconds of steady gaze. The loop also ends when the trigger is
		/// deactivated, as GazeCompleted does.
		/// </summary>
		private IEnumerator MaskGazingCoroutine () {
			_maskGazeTrigger.Activate();
			_maskGazeTrigger.OnClicked += OnClickedGazeTrigger;
			
			_gazeAttractParticleSystem.gameObject.SetActive(true);
			while (_maskGazePhase < 1f && _maskGazeTrigger.IsActive) {
				if (_maskGazeTrigger.GazedAt) {
					
					// The start haptic fires only on the change from not gazing to gazing, not
					// every frame.
					if (!_gazing) {
						_gazing = true;
						_raiseMaskGazeStartHaptic.Raise(this);
					}
					if (!_gazeParticleSystem.isPlaying) {
						_gazeParticleSystem.Play();
					}
				}
				else if (!_maskGazeTrigger.GazedAt) {
					_gazing = false;
					if (_gazeParticleSystem.isPlaying) {
						_gazeParticleSystem.Stop();
					}
				}
				_maskGazePhase += (_maskGazeTrigger.GazedAt ? _maskGazePhaseSpeed : -_maskGazePhaseSpeed) * Time.deltaTime;
				_maskGazePhase = Mathf.Clamp01(_maskGazePhase);
				SetMaskGazePhase(_maskGazePhase);
				yield return null;
			}

			// In multiplayer no local finish happens here; GazeCompleted runs only through
			// OnRemoteMaskGazeComplete.
			if (EvritroNetworkManager.MultiPlayerActive) {
				EvritroNetworkManager.Instance.LocalPlayer.CallCmdMaskGazeCompleted();
			}
			else {
				GazeCompleted();
			}

		}

		private void OnRemoteMaskGazeComplete (UnityEngine.Object obj) {
			GazeCompleted();
		}

		/// <summary>
		/// A click skips the fill by showing the full phase and finishing at once.
		/// </summary>
		private void OnClickedGazeTrigger () {
			if (_gazeCompleted) return;
			SetMaskGazePhase(1);
			if (EvritroNetworkManager.MultiPlayerActive) {
				EvritroNetworkManager.Instance.LocalPlayer.CallCmdMaskGazeCompleted();
			}
			else {
				GazeCompleted();
			}
		}

		private void GazeCompleted () {
			// Completion can arrive from the loop, a click or a remote event, so only the first
			// one counts.
			if (_gazeCompleted) return;
			_maskGazeTrigger.OnClicked -= OnClickedGazeTrigger;
			if (_gazeCoroutine != null) {
				StopCoroutine(_gazeCoroutine);
				_gazeCoroutine = null;
			}
			_raiseMaskGazeComplete.Raise(this);
			_gazeCompleted = true;
			_raiseMaskGazeCompleteHaptic.Raise(this);

			_maskGazeTrigger.Deactivate();
			_gazeAttractParticleSystem.gameObject.SetActive(false);
			_gazeParticleSystem.Stop();
			_gazeCompleteParticleSystem.Play();
			_audioMaskGazeComplete.Play();

			StartCoroutine(DoneGazingAtFullMaskCoroutine());
		}

		private IEnumerator DoneGazingAtFullMaskCoroutine () {
			
			// Fades the gaze shader from 1 to 0 over 1.5s; not awaited, so the rock sequence
			// starts alongside it.
			DOVirtual.Float(1, 0, 1.5f, x => {
				SetMaskGazePhase(x);
			});

			// Three rock raises in turn, each awaited and followed by a 1.5s pause.
			for (int i = 0; i < 3; i++) {
				_solrivexTrailController.SetAnimatorTriggers("tRaiseRock");
				yield return StartCoroutine(_rockController.ActivateRockCoroutine());
				yield return new WaitForSeconds(1.5f);
			}


			yield return StartCoroutine(_rockController.SpinToWinCoroutine());
			yield return new WaitForSeconds(1f);

			if (EvritroNetworkManager.MultiPlayerActive) {
				EvritroNetworkManager.Instance.LocalPlayer.CallCmdRequestTransitionToUniverse1();
			}
			else {
				RequestNextScene();
			}

		}

		private void OnRemoteTransitionRequest (UnityEngine.Object sender) {
			RequestNextScene();
		}

		private void RequestNextScene () {
			// Both the remote event and the local sequence can reach here, so the transition
			// starts only once.
			if (_transitioningToNextScene) return;
			_transitioningToNextScene = true;
			_requestTransitionToUniverse1.Raise(this);
			_rockController.ToSpaceAndBeyond();
			_solrivexTrailController.SetVisibility(false);
			_solrivexTrailParticleSystem.Play();
			float duration = _solrivexIntoLaserDuration;
			float startDelay = _solrivexIntoLaserStartDelay;
			// Shrinks over half the flight time while the path takes the full time, both after the
			// delay; with the defaults it is small by 2.25s and arrives at 3.5s.
			_solrivexTransform.DOScale(.1f, duration / 2).SetEase(_solrivexIntoLaserScaleEase).SetDelay(startDelay);
			_solrivexTransform.DOPath(_beamWaypoint.GetPath(), duration, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(_solrivexIntoLaserMoveEase).SetDelay(startDelay);
		}
	}
}
