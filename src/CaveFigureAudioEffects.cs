using UnityEngine;
using DG.Tweening;

public class CaveFigureAudioEffects : MonoBehaviour {
  /// <summary>
  /// When on, the loudest value seen so far becomes the peak, so output is relative to it. When
  /// off, the raw value is clamped to 0–1.
  /// </summary>
  [SerializeField] private bool _autoAdjustPeak = false; //we'll make sure; they are loud

  private AudioSource _audioSource1, _audioSource2; //the audiosource
  [SerializeField] private SkinnedMeshRenderer _subMeshA = null; //the original mesh renderer (legs)
  [SerializeField] private SkinnedMeshRenderer _subMeshB = null; //the original mesh renderer (backpack)
  [SerializeField] private float _intensitySmooth = 10f; //how smooth?

  [SerializeField, Header("BeatParticleSystem")] private ParticleSystem _beatParticleSystemPrefab = null; //particle system
  [SerializeField] private float _beatParticleSystemMinimumIntensity = 0.5f; //minimum of how low to trigger the particle system

  private float _intensity = 0f; //how intense
  private float _intensityPeak = 0.1f; //our maximum level we'll peak at

  private Material _subMaterialA, _subMaterialB; //we'll grab the materials to manipulate the shaders

  private ParticleSystem _beatParticleSystem; //referenced particle system
  private float _beatParticleSystemTime; //time at which the particlesystem plays next

  /// <summary>
  /// 512 bins match the total read by the eight bands in GetAudioIntensity.
  /// </summary>
  private readonly float[] _samplesBuffer = new float[512]; //our samples array

  private bool _intensityRising; //rests before the new rise
  private bool _visible; //whether the psychedelic magic appears or not

  static readonly int BeatPhaseId = Shader.PropertyToID("_VertexExtrusionPhase"); //writing this each gets messy, Shader.PropertyToID looks up the int so we don't have to search each time
  static readonly int TransitionPhaseId = Shader.PropertyToID("_TransitionPhase"); //same

  //assign the audio sources
  public void Setup(AudioSource a, AudioSource b) {
    _intensity = 0;
    _intensityPeak = 0.1f;
    _audioSource1 = a;
    _audioSource2 = b;
    enabled = true;
  }

  /// <summary>
  /// The .material accessor gives per-renderer instances, so each figure pulses on its own.
  /// </summary>
  void Awake() {
    //setup particlesystem
    if (_beatParticleSystemPrefab != null) {
      _beatParticleSystem = Instantiate(_beatParticleSystemPrefab, transform.position, transform.rotation, transform);
      ParticleSystem.ShapeModule shapeModule = _beatParticleSystem.shape;
      shapeModule.skinnedMeshRenderer = _subMeshA;
    }

    //get dat material tho
    _subMaterialA = _subMeshA.material;
    _subMaterialA.SetFloat(BeatPhaseId, 0f);
    _subMaterialA.SetFloat(TransitionPhaseId, 0f);

    _subMaterialB = _subMeshB.material;
    _subMaterialB.SetFloat(BeatPhaseId, 0f);
    _subMaterialB.SetFloat(TransitionPhaseId, 0f);

    //we dont need you anymore
    enabled = false;
  }

  // Update is called once per frame
  void Update() {
    float intensity = GetAudioIntensity(); //linearly go through the audio spectrum

    //if we are higher than our current intensity
    if (intensity > _intensity) {
      _intensity = intensity;

      //if we are also above our minimum spawn particle system level, let the method know we're doing the whole high thingy
      if (_intensity > _beatParticleSystemMinimumIntensity) {
        _intensityRising = true;
      }
    } else {
      //smoothendus feetendus
      _intensity = Mathf.Lerp(_intensity, intensity, _intensitySmooth * Time.deltaTime);

      //if we are rising, dont
      if (_intensityRising == true) {
        DoBeatParticle();
        _intensityRising = false;
      }
    }

    //set both materials to the same smoothened intesnsity level
    _subMaterialA.SetFloat(BeatPhaseId, _intensity);
    _subMaterialB.SetFloat(BeatPhaseId, _intensity);
  }

  //Fade in/out the magical magic
  public void DoFade(float target, float duration, float startDelay) {
    // Killing by this id stops an unfinished fade before the new one starts from the current
    // value.
    DOTween.Kill(this);
    float start = _subMaterialA.GetFloat(TransitionPhaseId);
    DOVirtual.Float(start, target, duration, (x) => {
      _subMaterialA.SetFloat(TransitionPhaseId, x);
      _subMaterialB.SetFloat(TransitionPhaseId, x);
    }).SetId(this).SetDelay(startDelay);
    // _visible switches immediately, even while the fade is still delayed.
    _visible = target != 0;
  }

  //if we ARE above the minimum intensity, as setup back up in the Update, and the visible is true, do some magic
  private void DoBeatParticle() {
    if (_visible == false || _beatParticleSystem == null || Time.time < _beatParticleSystemTime) {
      return;
    }

    _beatParticleSystem.Play(); //doing the PSEUDO MAGIC, wwwhheeeeee
    _beatParticleSystemTime = Time.time + _beatParticleSystem.main.duration; //plays again once this run is through
  }

  //Retrieve the audio intensity
  float GetAudioIntensity() {
    //if the audio sources are null, no audio here, CHEF
    if (_audioSource1 == null || _audioSource2 == null) {
      return 0f;
    }

    //find out whether the first iss playing or not, get the audio spectrum acordingly
    AudioSource audioSource = _audioSource1.isPlaying ? _audioSource1 : _audioSource2;
    audioSource.GetSpectrumData(_samplesBuffer, 0, FFTWindow.Blackman);

    /* 
      linearly go through the audio spectrum (but from left to right, NOT logarithic), 
      in this case we are iinvestigating 8 samples, and each sample has 2 to the power of the level do do, clamped between MIDI COMPLIANCE SHIZZZZZLLLLLLLLL.
      Then we calculate the average intensity from the buffer
    */
    int index = 0;
    float max = 0f;

    // The bands hold 2, 4, 8 … 128 bins, and the last holds 256 + 2. That makes 510 + 2 = 512, the
    // whole buffer.
    for (int i = 0; i < 8; ++i) {
      float intensity = 0;
      int toSample = (int)Mathf.Pow(2, i) * 2;

      if (i == 7) {
        toSample += 2;
      }

      for (int j = 0; j < toSample; ++j) {
        // Higher bins are weighted by their index, so high frequencies count more.
        intensity += _samplesBuffer[index] * (index + 1);
        index++;
      }

      // This divides by the running bin count rather than the band size. For example, band 1
      // covers bins 2–5 and is divided by 6.
      intensity /= index;
      intensity *= 30f;

      //if we're super loud, note this
      if (intensity > max) {
        max = intensity;
      }
    }

    //if we are not auto peaking, set the peak to 1 and return the clamped maximum intensity
    if (_autoAdjustPeak == false) {
      _intensityPeak = 1f;
      return Mathf.Clamp01(max);
    }

    //if we aint set it to our maximum yet, do so
    if (max > _intensityPeak) {
      _intensityPeak = max;
    }

    return max / _intensityPeak; //return the maximum value in the range of 0 to 1 (as its a fraction now)
  }
}
