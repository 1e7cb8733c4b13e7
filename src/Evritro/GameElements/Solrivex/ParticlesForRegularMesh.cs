/*
 * Feeds the skinned mesh's shared material the screen aspect ratio and two running clocks every
 * frame, in edit mode as well.
 */
using UnityEngine;

namespace Evritro.GameElements.Solrivex
{
    [ExecuteInEditMode]
    public class ParticlesForRegularMesh : MonoBehaviour
    {
        private static readonly int AspectRatioId = Shader.PropertyToID("_AspectRatio");
        private static readonly int NoiseTimeId = Shader.PropertyToID("_NoiseTime");
        private static readonly int BlinkTimeId = Shader.PropertyToID("_BlinkTime");

        private Material _material;

        private float _noiseTime;
        private float _blinkTime;

        [SerializeField, Range(0, 10)] private float _noiseTemporalfrequency = 1;
        [SerializeField, Range(0, 10)] private float _blinkTemporalfrequency = 1;

        private void Start()
        {
            // Using sharedMaterial means every renderer that uses this material sees the same
            // values.
            _material = transform.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        }

        private void Update()
        {
            // E.g. a 1920 by 1080 screen gives about 1.78.
            _material.SetFloat(AspectRatioId, (float) Screen.width / Screen.height);

            // The clocks accumulate deltaTime times frequency, so changing a frequency changes the
            // speed without making the phase jump. E.g. a frequency of 2 advances the clock by 2
            // per second.
            _noiseTime += Time.deltaTime * _noiseTemporalfrequency;
            _material.SetFloat(NoiseTimeId, _noiseTime);

            _blinkTime += Time.deltaTime * _blinkTemporalfrequency;
            _material.SetFloat(BlinkTimeId, _blinkTime);
        }
    }
}
