/*
 * Drives a tunnel made of three shader materials and a background cube, all taken from the first
 * four children. Every frame it scrolls the tunnel, pushes the field of view, and decays eight
 * per-band trigger offsets into the shaders. StartSequence runs a chained coroutine sequence:
 * laser fade-in, a fade to the horizontal stargate, then to the stargate, twist, speed-up, and a
 * camera warp. Each stage yields to the next and fires OnWormholeInWarp and then
 * OnWormholeComplete along the way.
 */
using UnityEngine;

public class WormHole : MonoBehaviour
{

    #region VARIABLES

    [Header("Settings"), Range(0, 1)]
    [SerializeField]
    private float speed = 1f;
    [Range(0, 2)]
    [SerializeField]
    private float fov = 1f;
    [SerializeField]
    private float speedMin = 0.05f, speedMax = 0.5f;

    /// <summary>
    /// Scales the fade and speed-up loops, but not the WaitForSeconds pauses, Warp, Pinch or
    /// FadeOut.
    /// </summary>
    [Header("Timings (Easter Egg)"), Range(0, 5)]
    [SerializeField]
    private float animationSpeedOverride = 1f;
    [SerializeField]
    private float laserFadeInDuration = 6f;
    [SerializeField]
    private float toInterstellarDuration = 6f, fadeToStargateDuration = 6f;
    [SerializeField]
    private float speedUpDuration = 6f;
    [SerializeField]
    private float warpDelay = 5f;
    [SerializeField]
    private float pinchDuration = 4f;
    [SerializeField]
    private float fadeOutDuration = 4f;
    [SerializeField]
    private float pauseOutDuration = 3f;

    [Header("Shading")]
    [SerializeField]
    private float overBright = 1.2f;

    private float zOffset = 0f;
    /// <summary>
    /// Eight bands, each with an offset and a decaying speed, are sent to the shaders as one float
    /// array.
    /// </summary>
    private float[] offsets = new float[8], offsetSpeeds = new float[8];

    private GameObject interstellar, starGate, starGateHorizontal, backgroundCube;
    private Material interstellarMaterial, starGateMaterial, starGateHorizontalMaterial, backgroundCubeMaterial;

    private WarpPulse cameraWarpPulse;

    #endregion

    #region CALLBACKS

    /// <summary>
    /// Invoked when SpeedUp finishes, just before Warp starts.
    /// </summary>
    public System.Action OnWormholeInWarp;
    public System.Action OnWormholeComplete;

    #endregion


    #region UNITY_FUNCTIONS
    /// <summary>
    /// Wormhole children: 0 = Interstellar, 1 = Stargate, 2 = Stargate Hor, 3 = Background cube
    /// </summary>
    private void Start()
    {
        interstellar = transform.GetChild(0).gameObject;
        starGate = transform.GetChild(1).gameObject;
        starGateHorizontal = transform.GetChild(2).gameObject;
        backgroundCube = transform.GetChild(3).gameObject;

        if (!interstellar)
            Debug.LogError("Wormhole:Start: Failed to get interstellar object!");
        if (!starGate)
            Debug.LogError("Wormhole:Start: Failed to get starGate object!");
        if (!starGateHorizontal)
            Debug.LogError("Wormhole:Start: Failed to get starGateHorizontal object!");
        if (!backgroundCube)
            Debug.LogError("Wormhole:Start: Failed to get background Quad object!");

        // Find interstellar material
        interstellarMaterial = interstellar.GetComponent<Renderer>().material;
        // .material yields a per-renderer instance, so these edits do not reach other objects
        // using the same asset.
        starGateMaterial = starGate.GetComponent<Renderer>().material;
        starGateHorizontalMaterial = starGateHorizontal.GetComponent<Renderer>().material;
        backgroundCubeMaterial = backgroundCube.GetComponent<Renderer>().material;
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Space))
            Trigger(Mathf.FloorToInt(Random.Range(0f, 8f)));

        // The background cube material is left out of the scrolling.
        foreach (var mat in new Material[] { interstellarMaterial, starGateMaterial, starGateHorizontalMaterial })
        {
            zOffset += Time.deltaTime * speed;
            mat.SetFloat("_FOV", fov);
            mat.SetFloat("_ZOffset", zOffset);
        }

        UpdateTriggers();
    }

    #endregion


    #region PUBLIC_FUNCTIONS

    /// <summary>
    /// Sets the band's speed to the current tunnel speed rather than adding to it.
    /// </summary>
    public void Trigger(int bandIndex)
    {
        if (bandIndex < offsetSpeeds.Length)
            offsetSpeeds[bandIndex] = speed;
        else
            Debug.Log("Trigger index out of range: " + bandIndex + " / " + offsetSpeeds.Length);
    }

    private void UpdateTriggers()
    {
        for (int i = 0; i < offsets.Length; i++)
        {
            offsets[i] += offsetSpeeds[i];
            // With a 0.9 decay, a kick of 1 adds 1, 0.9, 0.81 and so on to the offset, approaching
            // 10 in total. This is counted per frame, not per second.
            offsetSpeeds[i] *= 0.9f;
        }
        foreach (var mat in new Material[] { interstellarMaterial, starGateMaterial, starGateHorizontalMaterial })
            mat.SetFloatArray("_TriggerOffsets", offsets);
    }

    public GameObject GetBackgroundCube()
    {
        return backgroundCube;
    }

    public Material GetBackgroundCubeMaterial()
    {
        return backgroundCubeMaterial;
    }

    #endregion


    #region PUBLIC_PROPERTIES
    /// <summary>
    /// Write-only, so SpeedUp and StartSequence can set the scroll rate.
    /// </summary>
    public float Speed
    {
        set { speed = value; }
    }

    #endregion

    #region WORMHOLE_COLLAPSE_ANIMATION

    public void StartSequence()
    {
        // Resets every material parameter the sequence animates, so it starts from the lasers-only
        // state.
        this.Speed = speedMin;
        this.interstellarMaterial.SetFloat("_Brightness", this.progressToBrightness(1));
        this.interstellarMaterial.SetFloat("_Laser", 1);
        this.interstellarMaterial.SetFloat("_Amount", 0);
        this.starGateMaterial.SetFloat("_Brightness", 0);
        this.starGateMaterial.SetFloat("_Squeeze", 0);
        this.starGateMaterial.SetFloat("_Twist", 0);
        this.starGateHorizontalMaterial.SetFloat("_Brightness", 0);

        StartCoroutine(StartLasers());
    }

    private float progressToBrightness(float p)
    {
        // SmoothStep clamps p, so brightness ranges from 0 to overBright. For example, p = 0.5
        // gives 0.5 × 1.2 = 0.6.
        return Mathf.SmoothStep(0.0f, 1.0f, p) * this.overBright;
    }

    System.Collections.IEnumerator StartLasers()
    {
        this.interstellar.SetActive(true);
        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.laserFadeInDuration) * this.animationSpeedOverride;

            // Squaring the progress delays the ramp. At progress 0.5, SmoothStep(0.25) gives about
            // 0.156.
            this.interstellarMaterial.SetFloat("_Amount", Mathf.SmoothStep(0.0f, 1.0f, progress * progress));
            yield return null;
        }

        // Yielding the nested coroutine keeps the stages strictly one after another.
        yield return StartCoroutine(this.FadeToInterstellar());
    }

    System.Collections.IEnumerator FadeToInterstellar()
    {
        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.toInterstellarDuration) * this.animationSpeedOverride;

            this.interstellarMaterial.SetFloat("_Laser", 1 - progress);
            yield return null;
        }

        yield return StartCoroutine(this.FadeToStargateHorizontal());
    }

    System.Collections.IEnumerator FadeToStargateHorizontal()
    {
        starGateHorizontal.SetActive(true);

        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.fadeToStargateDuration) * this.animationSpeedOverride;

            // The interstellar brightness falls while the horizontal stargate rises, and the two
            // cross at half of overBright.
            this.interstellarMaterial.SetFloat("_Brightness", this.progressToBrightness(1 - progress));
            this.starGateHorizontalMaterial.SetFloat("_Brightness", this.progressToBrightness(progress));
            yield return null;
        }

        // The pause is not scaled by animationSpeedOverride.
        this.interstellar.SetActive(false);
        yield return new WaitForSeconds(this.pauseOutDuration);
        yield return StartCoroutine(FadeToStargate());
    }

    System.Collections.IEnumerator FadeToStargate()
    {
        this.starGate.SetActive(true);

        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.fadeToStargateDuration) * this.animationSpeedOverride;

            this.starGateHorizontalMaterial.SetFloat("_Brightness", this.progressToBrightness(1 - progress));
            this.starGateMaterial.SetFloat("_Brightness", this.progressToBrightness(progress));
            yield return null;
        }

        starGateHorizontal.SetActive(false);
        yield return new WaitForSeconds(this.pauseOutDuration);
        yield return StartCoroutine(Twist());

    }

    System.Collections.IEnumerator Twist()
    {
        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.speedUpDuration) * this.animationSpeedOverride;

            // Twist ramps from 0 to 1 here, and SpeedUp then unwinds it back to 0.
            this.starGateMaterial.SetFloat("_Twist", Mathf.SmoothStep(0.0f, 1.0f, progress));
            yield return null;
        }

        yield return StartCoroutine(SpeedUp());
    }

    System.Collections.IEnumerator SpeedUp()
    {
        yield return new WaitForSeconds(warpDelay);

        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.speedUpDuration) * this.animationSpeedOverride;

            // With the defaults, speed goes from 0.05 to 0.5, reaching 0.275 at progress 0.5.
            this.Speed = Mathf.Lerp(this.speedMin, this.speedMax, Mathf.SmoothStep(0.0f, 1.0f, progress));
            this.starGateMaterial.SetFloat("_Twist", 1 - Mathf.SmoothStep(0.0f, 1.0f, progress));
            yield return null;
        }

        if (OnWormholeInWarp != null)
            OnWormholeInWarp();

        yield return StartCoroutine(Warp());
    }

    System.Collections.IEnumerator Warp()
    {
        // Without a warp pulse, the sequence goes straight to completion.
        if (cameraWarpPulse)
        {
            cameraWarpPulse.ActivateWarpPulse();
            // The pulse start is placed WarpStartFromEnd seconds before the camera pulse ends.
            // With the defaults of 2 and 0.2, that is 1.8 s after activation.
            this.starGateMaterial.SetFloat("_PulseStart", Time.time + cameraWarpPulse.Duration - cameraWarpPulse.WarpStartFromEnd);
            float progress = 0;

            while (progress < 1)
            {
                // Only waits out the camera pulse's Duration in real frames, without the speed
                // override.
                progress += (Time.deltaTime / cameraWarpPulse.Duration);
                yield return null;
            }
        }

        if (OnWormholeComplete != null)
            OnWormholeComplete();

        yield return null;
    }

    /// <summary>
    /// Squeezes the stargate, then hands off to FadeOut, which also raises OnWormholeComplete.
    /// </summary>
    System.Collections.IEnumerator Pinch()
    {
        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.pinchDuration);

            this.starGateMaterial.SetFloat("_Squeeze", Mathf.SmoothStep(0.0f, 1.0f, progress));
            yield return null;
        }

        yield return StartCoroutine(this.FadeOut());
    }

    System.Collections.IEnumerator FadeOut()
    {
        float progress = 0;

        while (progress < 1)
        {
            progress += (Time.deltaTime / this.fadeOutDuration);

            this.starGateMaterial.SetFloat("_Brightness", this.progressToBrightness(1 - progress));
            yield return null;
        }

	this.starGate.SetActive(false);

        // The completion callback runs one frame after the stargate is hidden.
        yield return null;

        if (OnWormholeComplete != null)
            OnWormholeComplete();
    }
    #endregion
}
