/*
 * Starts an Animator's first layer at a random point and ramps its playback speed up or down along
 * curves set in the editor.
 */
using UnityEngine;
using DG.Tweening;

public class SetPose : MonoBehaviour {
    [SerializeField]
    private Animator animator;
    public float animPose;
    [SerializeField, Range(0,1)]
    private float animPlaySpeed;

    private bool state;

    [SerializeField, Range(0,1)]
    float PhaseDuration;

    [SerializeField]
    AnimationCurve AnimPlaybackTransitionFrom;
    [SerializeField]
    AnimationCurve AnimPlaybackTransitionTo;
    AnimationCurve AnimPlaybackCurve;

    private float easeTime;

    private float valA;
    private float valB;

    void Start() {
        UpdatePose();
    }

    public void UpdatePose()
    {
        // This sets the speed to ramp from 0 up to animPlaySpeed; StopAnim sets the reverse ramp.
        state = true;
        easeTime = 0;
        animPose = Mathf.Clamp01(animPose);
        float t = Random.value;
        valA = 0;
        valB = animPlaySpeed;

        // Plays layer 0 from normalized time t, a random value from 0 to 1.
        animator.Play(0, 0, t);
    }

    public void StopAnim()
    {
        state = false;
        easeTime = 0;
        valA = animPlaySpeed;
        valB = 0;
    }

    void LateUpdate() {
        easeTime += Time.deltaTime;
        AnimPlaybackCurve = (state ? AnimPlaybackTransitionFrom : AnimPlaybackTransitionTo);
        // Progress is easeTime times (1 - PhaseDuration), clamped to 0..1; with PhaseDuration 0.5
        // the ramp completes after 2 s, and at 1 the speed stays at valA.
        animator.speed = Mathf.Clamp01(DOVirtual.EasedValue(valA, valB, Mathf.Clamp01(easeTime * (1 - PhaseDuration)), AnimPlaybackCurve));
    }
}
