/*
 * A torch light that trails an AR camera, fades on and off, and flickers while lit. Initialize
 * must be called first: LateUpdate reads the camera transform it stores, and TurnOn leaves the
 * light alone until _isEnabled is set. Turning on tweens the light up. When the intensity tween
 * completes, it starts LightVariationRoutine, which eases intensity and spot angle each frame
 * toward targets scaled by the dimmer modifiers. Update computes those modifiers from
 * TorchlightDimmers and publishes the light's pose and a reduced cone angle as global shader
 * values.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace Evritro.GameElements
{
  public class PlayerTorch : MonoBehaviour
  {
    [SerializeField]
    private Collider _gazeCollider;
    [Header("Light")]
    [SerializeField]
    private Light _torchlight;
    [SerializeField]
    [Range(0.0f, 1f)]
    private float _torchRevealAmount = 0.75f;
    [Header("Light Jittering")]
    [SerializeField]
    private bool _enableSpotlightIntensityJitter;
    [SerializeField]
    private float _lightIntensity = 2f;
    [SerializeField]
    private bool _enableSpotlightAngleJitter;
    [SerializeField]
    private float _lightSpotAngle = 55f;
    [SerializeField]
    private float _shadowIntensity = 1f;
    [Header("Camera smoothing")]
    [SerializeField]
    private float _rotationSmooth = 8f;
    [SerializeField]
    private float _positionSmooth = 5f;
    [SerializeField]
    private bool _enablePositionJitter;
    [SerializeField]
    private float _positionJitterSmooth = 3f;
    [SerializeField]
    private Vector3 _positionJitterAmount;
    [Header("Light Dimmer Detection")]
    [SerializeField]
    [Range(0.0f, 1f)]
    private float _minimumDotProduct = 0.95f;
    [SerializeField]
    private float _dimIntensityPerDimmer = 0.25f;
    [SerializeField]
    private float _dimSpotAnglePerDimmer = 0.25f;
    [SerializeField]
    private Vector3 _torchlightCameraOffset = new Vector3(0.0f, -0.8f, 0.0f);
    /// <summary>
    /// Overwritten every frame by Update whenever a registry exists.
    /// </summary>
    [SerializeField]
    private int _dimmersInView;
    /// <summary>
    /// Multipliers in 0..1 that ease toward 1 minus dimmers in view times the per-dimmer amount.
    /// </summary>
    private float _dimIntensityModifier = 1f;
    private float _dimSpotAngleModifier = 1f;
    /// <summary>
    /// Camera-space offset eased toward random targets by LightVariationRoutine and added to the
    /// fixed offset.
    /// </summary>
    private Vector3 _positionJitter;
    private bool _isLightOn;
    [Header("SFX")]
    [SerializeField]
    private AudioSource _torchOn;
    private Transform _arCameraTransform;
    private bool _isEnabled;

    public void Initialize(Transform arCameraTransform)
    {
      this._isEnabled = true;
      this._arCameraTransform = arCameraTransform;
      this._torchlight.intensity = 0.0f;
      this._torchlight.spotAngle = 0.0f;
      // _isLightOn starts false, so this only disables the gaze collider and returns; the light
      // stays at zero intensity and angle.
      this.TurnOn(false);
    }

    private void LateUpdate()
    {
      // The offset and jitter are in camera space, so the torch sits below the view and moves with
      // it.
      // Frame-rate-scaled lerp, so the torch trails the camera smoothly instead of snapping to it.
      this.transform.position = Vector3.Lerp(this.transform.position, this._arCameraTransform.TransformPoint(this._torchlightCameraOffset + this._positionJitter), this._positionSmooth * Time.deltaTime);
      // Rotation uses the same frame-scaled easing, with its own rate.
      this.transform.rotation = Quaternion.Slerp(this.transform.rotation, this._arCameraTransform.rotation, this._rotationSmooth * Time.deltaTime);
    }

    public void Disable()
    {
      if (!this._isLightOn)
      {
        this._isEnabled = false;
        this.gameObject.SetActive(false);
      }
      else
      {
        // This must run before _isEnabled is cleared, because TurnOn ignores requests when
        // disabled; the 0.2 s delay matches the fade-off.
        this.TurnOn(false);
        this._isEnabled = false;
        DOVirtual.DelayedCall(0.2f, () => this.gameObject.SetActive(false));
      }
    }

    public void TurnOn(bool lightOn)
    {
      // The collider follows the request before the early return, even when the state is unchanged
      // or the torch is disabled.
      this._gazeCollider.enabled = lightOn;
      if (lightOn == this._isLightOn || !this._isEnabled)
        return;
      this._isLightOn = lightOn;
      if (this._isLightOn)
        this.OnLightTurnedOn(0.5f);
      else
        this.OnLightTurnedOff(0.2f);
    }

    public bool ToggleLight()
    {
      this.TurnOn(!this._isLightOn);
      return this._isLightOn;
    }

    public bool IsOn() => this._isLightOn;

    private void OnLightTurnedOff(float duration)
    {
      // Kills pending on-tweens, including the spot angle tween, because the helper sets the light
      // as its target.
      this._torchlight.DOKill();
      this._torchlight.DOIntensity(0.3f, duration);
      this._torchlight.DOShadowStrength(0.3f, duration);
      this._torchlight.DOSpotAngle(0.0f, duration);
    }

    private void OnLightTurnedOn(float duration)
    {
      this._torchOn.Play();
      this._torchlight.DOKill();
      this._torchlight.intensity = 4f;
      // If the light is turned off before this completes, DOKill drops the tween without its
      // callback, so the variation routine never starts.
      this._torchlight.DOIntensity(this._lightIntensity, duration).OnComplete(this.LightVariation);
      this._torchlight.DOShadowStrength(this._shadowIntensity, duration);
      // A brief flare: with 55 degrees the cone starts at 60.5 and narrows to 55 over twice the
      // duration.
      this._torchlight.spotAngle = this._lightSpotAngle * 1.1f;
      this._torchlight.DOSpotAngle(this._lightSpotAngle, duration * 2f);
    }

    private void LightVariation() => this.StartCoroutine(this.LightVariationRoutine());

    private IEnumerator LightVariationRoutine()
    {
      // Stops once the light is off, leaving the off tweens in sole control.
      while (this._isLightOn)
      {
        if (this._enablePositionJitter)
        {
          // A fresh random target each frame, followed only partway, keeps the jitter smooth
          // instead of jumpy.
          Vector3 jitterTarget = new Vector3(this._positionJitterAmount.x * Random.Range(-1f, 1f), this._positionJitterAmount.y * Random.Range(-1f, 1f), this._positionJitterAmount.z * Random.Range(-1f, 1f));
          this._positionJitter = Vector3.Lerp(this._positionJitter, jitterTarget, this._positionJitterSmooth * Time.deltaTime);
        }
        // With two dimmers at 0.25 each, the target angle is 55 × 0.5 × jitter, reached gradually
        // at a rate of 3 per second.
        this._torchlight.spotAngle = Mathf.Lerp(this._torchlight.spotAngle, this._lightSpotAngle * this._dimSpotAngleModifier * (this._enableSpotlightAngleJitter ? PlayerTorch.RandomSpotAngleMultiplier() : 1f), 3f * Time.deltaTime);
        this._torchlight.intensity = Mathf.Lerp(this._torchlight.intensity, this._lightIntensity * this._dimIntensityModifier * (this._enableSpotlightIntensityJitter ? PlayerTorch.RandomIntensityMultiplier() : 1f), 3f * Time.deltaTime);
        yield return null;
      }
    }

    private void Update()
    {
      // The forward vector is negated, so shaders get the direction pointing back toward the
      // light.
      Shader.SetGlobalVector("_SpotLightDirectionGlobal", -this._torchlight.transform.forward);
      Shader.SetGlobalVector("_SpotLightPositionGlobal", this._torchlight.transform.position);
      Shader.SetGlobalFloat("_SpotLightAngleGlobal", this._torchlight.spotAngle * this._torchRevealAmount);
      // Without a registry, the dim modifiers keep their last values.
      if (TorchlightDimmers.Instance == null)
        return;
      this._dimmersInView = TorchlightDimmers.Instance.GetDimmerAmount(this.transform, this._minimumDotProduct);
      // Two dimmers at 0.25 give a target of 0.5; four or more clamp to 0, fully dimmed.
      this._dimIntensityModifier = Mathf.Lerp(this._dimIntensityModifier, Mathf.Clamp01(1f - (float) this._dimmersInView * this._dimIntensityPerDimmer), 1f * Time.deltaTime);
      this._dimSpotAngleModifier = Mathf.Lerp(this._dimSpotAngleModifier, Mathf.Clamp01(1f - (float) this._dimmersInView * this._dimSpotAnglePerDimmer), 1f * Time.deltaTime);
    }

    private static float RandomIntensityMultiplier()
    {
      // Perlin noise around 0..1 maps this to roughly 0.8–1.0, varying smoothly over time.
      return 0.19999999f * Mathf.PerlinNoise(Time.time * 2f, 0.0f) + 0.8f;
    }

    private static float RandomSpotAngleMultiplier()
    {
      // Roughly 0.95–1.05, so the cone varies by about ±5%.
      return 0.099999964f * Mathf.PerlinNoise(Time.time * 2f, 0.0f) + 0.95f;
    }
  }
}
