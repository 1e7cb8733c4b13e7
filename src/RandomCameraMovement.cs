/*
 * Moves and rotates this object every frame from Perlin noise sampled along slowly advancing time,
 * giving smooth wandering motion.
 */
using UnityEngine;

public class RandomCameraMovement : MonoBehaviour
{
    [SerializeField]
    float _rotationAmp = 360f;

    [SerializeField]
    float _positionAmp = 100f;
    void Update()
    {
        var x = Time.time * 0.05f;

        // Each axis reads a different noise row. Output near 0..1 is remapped to about -1..1.
        var pos = new Vector3(Mathf.PerlinNoise(x, 0.3f) * 2 - 1, Mathf.PerlinNoise(x, 0.7f) * 2 - 1, Mathf.PerlinNoise(x, 0.9f) * 2 - 1);
        transform.position = pos * _positionAmp;

        var rot = new Vector3(Mathf.PerlinNoise(x, 0.1f) * 2 - 1, Mathf.PerlinNoise(x, 0.6f) * 2 - 1, Mathf.PerlinNoise(x, 0.8f) * 2 - 1);
        transform.eulerAngles = rot * _rotationAmp;
    }
}
