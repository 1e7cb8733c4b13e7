/*
 * Plays a camera field-of-view pulse driven by a curve over Duration seconds, started by the Space
 * key or by ActivateWarpPulse.
 */
using UnityEngine;

public class WarpPulse : MonoBehaviour
{

    #region VARIABLES

    [SerializeField]
    private Transform Wormhole;

    [SerializeField]
    private AnimationCurve FocalLength;

    [SerializeField]
    public float Duration = 2f;

    [SerializeField, Range(0, 1.5f)]
    public float WarpStartFromEnd = 0.2f;

    private Camera camera;
    /// <summary>
    /// Starting far in the past makes t huge, so the field of view stays untouched until a pulse
    /// begins.
    /// </summary>
    private float warpStartTime = -float.MaxValue;

    #endregion


    #region UNITY_FUNCTIONS

    private void Start()
    {
        camera = GetComponent<Camera>();
        if (!camera)
            Debug.LogWarning("Could not find a camera for WarpPulse effect!");
    }
    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
            ActivateWarpPulse();

        float t = (Time.time - warpStartTime) / Duration;
        // t runs 0 to 1 over Duration, for example 0.5 one second into a 2 s pulse. After that,
        // the last evaluated value is kept.
        if (t <= 1)
            camera.fieldOfView = FocalLength.Evaluate(t);
    }

    #endregion


    #region PUBLIC_FUNCTIONS

    public void ActivateWarpPulse()
    {
        Wormhole.localScale = new Vector3(10, 10, 10);
        warpStartTime = Time.time;
    }

    #endregion
}
