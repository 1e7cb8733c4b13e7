/*
 * Makes an object spin and bob continuously with randomised motion, so that copies of it move out
 * of step. Awake records the starting local position and draws a random spin axis, spin speed and
 * direction, hover phase, amplitude and frequency. Update then rotates the object about that axis
 * and sets its height to a sine of the advancing phase.
 */
using DG.Tweening;
using UnityEngine;

public class HoverAndRotate : MonoBehaviour
{
    [SerializeField]
    private Vector2 _spinSpeedRange = new Vector2(5f, 30f);
    /// <summary>
    /// Degrees per second. The sign is drawn at random in Awake, so the spin can go either way.
    /// </summary>
    private float _spinSpeed;

    [SerializeField]
    private Vector2 _hoverAmplitudeRange = new Vector2(0.333f, 1.5f);
    private float _hoverAmplitude = 1f;
    /// <summary>
    /// Phase of the hover sine, in radians, advanced by _hoverFrequency per second.
    /// </summary>
    private float _hoverSin;

    [SerializeField]
    private Vector2 _hoverFrequencyRange = new Vector2(0.5f, 2f);
    private float _hoverFrequency = 1f;

    [SerializeField]
    private Ease _hoverEasing = Ease.InOutQuint;

    private Vector3 _startPosition;
    private Vector3 _spinDir;

    private void Awake()
    {
        _startPosition = transform.localPosition;
        // Normalising gives a unit axis, so the rotation rate depends only on _spinSpeed.
        _spinDir = new Vector3(
            Random.Range(-1f, 1f),
            Random.Range(-1f, 1f),
            Random.Range(-1f, 1f)).normalized;
        _spinSpeed = Random.Range(_spinSpeedRange.x, _spinSpeedRange.y);
        // The integer Random.Range excludes 2, so this is a 50/50 choice between 0 and 1.
        if (Random.Range(0, 2) == 1)
            _spinSpeed *= -1;
        // A random starting phase of 0–10 radians keeps neighbouring objects from bobbing in sync.
        _hoverSin += Random.Range(0f, 10f);
        _hoverAmplitude = Random.Range(_hoverAmplitudeRange.x, _hoverAmplitudeRange.y);
        _hoverFrequency = Random.Range(_hoverFrequencyRange.x, _hoverFrequencyRange.y);
    }

    void Update()
    {
        transform.Rotate(_spinDir * _spinSpeed * Time.deltaTime);

        // The offset is applied to the cached start position rather than added to the current one,
        // so the height stays within ±amplitude and does not drift.
        float yOffset = Mathf.Sin(_hoverSin) * _hoverAmplitude;
        _hoverSin += Time.deltaTime * _hoverFrequency;
        transform.localPosition = _startPosition + Vector3.up * yOffset;
    }
}
