/*
 * Drives a staged effect on a set of rocks. Each call to ActivateRockCoroutine takes the next rock
 * in array order, shakes it, lifts it and leaves it bobbing and turning. It then raises an event
 * with the count raised so far. SpinToWinCoroutine ramps a phase from 0 to 1 over three seconds,
 * and SetSpinPhase turns that phase into group spin speed, loop pitch, particle rates and a gaze
 * event; _spinSpeed is the state shared with the per-frame rotation loop. ToSpaceAndBeyond sends
 * every rock along the laser path and hides it, and Awake must run first because it fills each
 * rock's material and particle systems.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements
{
  public class MaskRockController : MonoBehaviour
  {
    [SerializeField]
    [Header("Raise Events")]
    private Temple.GameEvents.GameEventInt _onMagicRockRaised;
    [SerializeField]
    private Temple.GameEvents.GameEventFloat _onMagicRockGaze;
    [SerializeField]
    [Header("Rocks")]
    private Transform _rockGroup;
    [SerializeField]
    private MaskRockController.MagicRock[] _magicRocks;
    [Header("1 - Shake in the ground")]
    [SerializeField]
    private float _shakeStrength = 0.1f;
    [SerializeField]
    private float _shakeDuration = 1f;
    [SerializeField]
    private ParticleSystem _disturbParticleSystemPrefab;
    [Header("2 - Raise into the sky")]
    [SerializeField]
    private ParticleSystem _unearthParticleSystemPrefab;
    [SerializeField]
    private TrailRenderer _rockTrailRendererPrefab;
    [SerializeField]
    private float _raiseHeight = 1f;
    [SerializeField]
    private float _raiseDuration = 1f;
    [SerializeField]
    private Ease _raiseEasing;
    [Header("2 - Hovar without flapping")]
    [SerializeField]
    private float _floatAmplitude = 0.5f;
    [SerializeField]
    private float _floatFrequency = 1f;
    [SerializeField]
    private Ease _floatEasing;
    [ColorUsage(true, true)]
    [SerializeField]
    private Color _rockEmissionColor = Color.green;
    [Header("3 - Gaze stuff")]
    [SerializeField]
    private AnimationCurve _gazeSpinSpeedCurve;
    [SerializeField]
    private float _spinSpeedMax = 900f;
    [SerializeField]
    private float _gazeDebrisEmissionMax = 100f;
    [SerializeField]
    private float _gazeSwirlsEmissionMax = 100f;
    [SerializeField]
    private SolrivexWaypoint _laserWaypoint;
    [SerializeField]
    private ParticleSystem _gazeMainParticleSystem;
    [SerializeField]
    private ParticleSystem _gazeDebrisParticleSystem;
    [SerializeField]
    private ParticleSystem _gazeSwirlsParticleSystem;
    [SerializeField]
    [Header("Sound stuff")]
    private AudioSource _raiseRockAudioSource;
    [SerializeField]
    private AudioSource _gazeLoopAudioSource;
    [SerializeField]
    private Vector2 _gazeLoopAudioPitchRange = new Vector3(0.5f, 1.5f);
    [SerializeField]
    private AudioSource _laserStateChangeAudioSource;
    [SerializeField]
    private Vector2 _laserStateChangeAudioSourceVolumeRange = new Vector3(0.75f, 1.5f);
    [SerializeField]
    private AudioSource _beamActivatedAudioSource;
    private ParticleSystem.EmissionModule _gazeDebrisEmission;
    private ParticleSystem.EmissionModule _gazeSwirlsEmission;
    /// <summary>
    /// Number of rocks activated so far, which is also the index of the next one; only
    /// ActivateRockCoroutine advances it.
    /// </summary>
    private int _rockIndex;
    /// <summary>
    /// Degrees per second around Y, written by SetSpinPhase and read every frame by
    /// SpinRockGroupCoroutine.
    /// </summary>
    private float _spinSpeed;
    private Coroutine _spinRockGroupCoroutine;

    private void Awake()
    {
      this._gazeLoopAudioSource.volume = 0.0f;
      for (int index = 0; index < this._magicRocks.Length; ++index)
      {
        Transform rockTransform = this._magicRocks[index].RockTransform;
        // Reading .material gives this renderer its own material instance, so the emission tween
        // later tints only this rock.
        this._magicRocks[index].RockMaterial = rockTransform.GetComponent<MeshRenderer>().material;
        // Both particle systems are placed at the rock's starting pose but parented to this
        // controller, not the rock, so they stay at the ground spot while the rock rises.
        this._magicRocks[index].DisturbParticleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(this._disturbParticleSystemPrefab, rockTransform.position, rockTransform.rotation, this.transform);
        this._magicRocks[index].UnearthParticleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(this._unearthParticleSystemPrefab, rockTransform.position, rockTransform.rotation, this.transform);
      }
      // EmissionModule is a handle onto the particle system, so writing rateOverTime on these
      // cached copies changes the live systems.
      this._gazeDebrisEmission = this._gazeDebrisParticleSystem.emission;
      this._gazeSwirlsEmission = this._gazeSwirlsParticleSystem.emission;
    }

    public IEnumerator ActivateRockCoroutine()
    {
      // Each call consumes the next rock, so it must be called no more than _magicRocks.Length
      // times.
      MaskRockController.MagicRock magicRock = this._magicRocks[this._rockIndex++];
      Transform rockTransform = magicRock.RockTransform;
      // The three-second emission fade runs on its own and is not awaited by the yields below.
      magicRock.RockMaterial.DOColor(this._rockEmissionColor, "_EmissionColor", 3f);
      magicRock.DisturbParticleSystem.Play();
      yield return rockTransform.DOShakeScale(this._shakeDuration, this._shakeStrength).WaitForCompletion();
      magicRock.DisturbParticleSystem.Stop();
      // The trail is parented to the rock so it follows the raise, the hover and the final path.
      UnityEngine.Object.Instantiate<TrailRenderer>(this._rockTrailRendererPrefab, rockTransform.position, rockTransform.rotation, rockTransform);
      this._raiseRockAudioSource.transform.position = magicRock.RockTransform.position;
      this._raiseRockAudioSource.Play();
      magicRock.UnearthParticleSystem.Play();
      // The target is taken from the current local Y, e.g. local Y 0 with height 1 rises to 1.
      yield return rockTransform.DOLocalMoveY(rockTransform.localPosition.y + this._raiseHeight, this._raiseDuration).SetEase(this._raiseEasing).WaitForCompletion();
      // Yoyo hover from the risen height up by the amplitude and back; _floatFrequency is the
      // seconds per half cycle, so larger values bob slower. It loops until ToSpaceAndBeyond kills
      // it.
      rockTransform.DOLocalMoveY(rockTransform.localPosition.y + this._floatAmplitude, this._floatFrequency).SetLoops(-1, LoopType.Yoyo).SetEase(this._floatEasing);
      // One full additive turn per second, looping without end.
      rockTransform.DOLocalRotate(new Vector3(0.0f, 360f, 0.0f), 1f, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
      // The index was already incremented, so the event carries a 1-based count: the first rock
      // raises 1.
      this._onMagicRockRaised.Raise(this, this._rockIndex);
      // Volume grows with progress: with range 0.75–1.5 and three rocks, the first raise gives
      // 0.75 + 0.75 × 1/3 = 1.0 and the last gives 1.5.
      this._laserStateChangeAudioSource.volume = Mathf.Lerp(this._laserStateChangeAudioSourceVolumeRange.x, this._laserStateChangeAudioSourceVolumeRange.y, (float) this._rockIndex / (float) this._magicRocks.Length);
      this._laserStateChangeAudioSource.Play();
      yield return null;
    }

    public IEnumerator SpinToWinCoroutine()
    {
      this._gazeLoopAudioSource.volume = 0.0f;
      // Only started if idle, so a repeat call fades in the running clip instead of restarting it.
      if (!this._gazeLoopAudioSource.isPlaying)
        this._gazeLoopAudioSource.Play();
      this._gazeLoopAudioSource.DOFade(1f, 0.5f);
      this._gazeMainParticleSystem.Play();
      // Started before the phase ramp so the group turns at whatever speed SetSpinPhase last
      // wrote. A repeated call replaces the running loop rather than adding a second one.
      if (this._spinRockGroupCoroutine != null)
        this.StopCoroutine(this._spinRockGroupCoroutine);
      this._spinRockGroupCoroutine = this.StartCoroutine(this.SpinRockGroupCoroutine());
      // At phase 0.5 with default settings, pitch is 1.0 and both emission rates are 50 per
      // second.
      yield return DOVirtual.Float(0.0f, 1f, 3f, x => this.SetSpinPhase(x)).WaitForCompletion();
      // The loop holds full volume for three more seconds, then fades; spin speed keeps its last
      // value, since nothing resets it.
      this._gazeLoopAudioSource.DOFade(0.0f, 0.5f).SetDelay(3f);
    }

    private void SetSpinPhase(float phase)
    {
      this._gazeLoopAudioSource.pitch = Mathf.Lerp(this._gazeLoopAudioPitchRange.x, this._gazeLoopAudioPitchRange.y, phase);
      // The curve shapes the ramp; a curve value of 1 gives the full 900 degrees per second.
      this._spinSpeed = this._gazeSpinSpeedCurve.Evaluate(phase) * this._spinSpeedMax;
      this._gazeDebrisEmission.rateOverTime = phase * this._gazeDebrisEmissionMax;
      this._gazeSwirlsEmission.rateOverTime = phase * this._gazeSwirlsEmissionMax;
      this._onMagicRockGaze.Raise(this, phase);
    }

    private IEnumerator SpinRockGroupCoroutine()
    {
      // Coroutines keep running when the component is disabled, so the loop checks enabled to end
      // itself.
      while (this.enabled)
      {
        // Scaling by deltaTime makes _spinSpeed a rate in degrees per second, independent of frame
        // rate.
        this._rockGroup.Rotate(new Vector3(0.0f, this._spinSpeed, 0.0f) * Time.deltaTime);
        yield return new WaitForEndOfFrame();
      }
    }

    public void ToSpaceAndBeyond()
    {
      this._beamActivatedAudioSource.Play();
      // All rocks share one path, so they follow the same route and start together.
      Vector3[] path = this._laserWaypoint.GetPath();
      for (int index = 0; index < this._magicRocks.Length; ++index)
      {
        Transform t = this._magicRocks[index].RockTransform;
        // The endless hover and spin would fight the path, so they end here.
        t.DOKill();
        // Each iteration captures its own t, so each completion callback hides its own rock after
        // the three-second flight.
        t.DOPath(path, 3f).SetEase(Ease.InSine).OnComplete(() => t.gameObject.SetActive(false));
      }
    }

    /// <summary>
    /// Only the transform is set in the inspector; Awake fills the other three properties at
    /// runtime.
    /// </summary>
    [Serializable]
    public class MagicRock
    {
      [SerializeField]
      private Transform _rockTransform;

            public Transform RockTransform => this._rockTransform;

            public Material RockMaterial { get; set; }

            public ParticleSystem DisturbParticleSystem { get; set; }

            public ParticleSystem UnearthParticleSystem { get; set; }
    }
  }
}
