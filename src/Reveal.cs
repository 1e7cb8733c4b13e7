/*
 * Drives a reveal and a dissolve of an AR scene by tweening shader floats on four skinned-mesh
 * materials with DOTween. Start caches the materials and sets them to their hidden state.
 * RevealSolrivex runs from the R key or the context menu and builds one sequence that tweens the
 * materials to their visible values. The hide event runs DissolveSolrivex, which tweens the mesh
 * and particles back; both methods share TransitionAnim, so each first kills whatever sequence is
 * running. Each frame the camera position is also passed to the particle shader and used to place
 * the surrounding particle effect.
 */
using Evritro.AR;
using System;
using UnityEngine;
using DG.Tweening;
using Temple.GameEvents;

public class Reveal : MonoBehaviour
{
    [SerializeField]
    private ARSceneSetup _arSceneSetup;

    [SerializeField]
    private ParticleSystem _userSurroundingEffect;

    [SerializeField]
    private SolrivexSpaceAnimationControl _solrivexAnimControl;

    [SerializeField]
    private ConstellationReveal _constellationReveal;


    [SerializeField]
    private GameObject InputMesh;
    [SerializeField]
    private GameObject InputParticleMesh;
    [SerializeField]
    private GameObject ConstellationStars;
    [SerializeField]
    private GameObject ConstelletaionLines;
    [SerializeField]
    private SetPose poseSetter;

    /// <summary>
    /// These hold shared materials, so every change here reaches every renderer that uses the same
    /// material, not only these objects.
    /// </summary>
    private Material InputMeshMaterial;
    private Material InputParticleMeshMaterial;
    private Material ConstellationStarsMaterial;
    private Material ConstellationLinesMaterial;

    /// <summary>
    /// Star brightness and size read from the material in Start; the reveal tweens the stars back
    /// to these values.
    /// </summary>
    private float InitConstellationStarBrightness;
    private float InitConstellationStarSize;

    /// <summary>
    /// Fractions of the initial star brightness and size applied in Start as the hidden state; with
    /// a size of 2 and InitStarSizeK 0.25 the stars start at 0.5.
    /// </summary>
    [Header("Animation")]
    [Space]
    [Range(0, 1)]
    [SerializeField] float InitStarBrightnessK;
    [Range(0, 1)]
    [SerializeField] float InitStarSizeK;

    [Header("Events")]
    [Space]
    [SerializeField]
    private GameEventFloat _hideObjectsEvent;

    [Space]
    Sequence TransitionAnim;

    [Header("Animation Curves")]
    [Space]

    [SerializeField] AnimationCurve MeshAppearCurve;
    [Space]
    [SerializeField] AnimationCurve MeshParticleGatherCurve;

    [Space]
    [SerializeField] AnimationCurve MeshParticleFadeInCurve;

    [Space]
    [SerializeField] AnimationCurve ConstellationStarBrightnessCurve;
    [Space]
    [SerializeField] AnimationCurve ConstellationStarSizeCurve;

    [Space]
    [SerializeField] AnimationCurve ConstellationLineAppearCurve;

    [Space]
    [SerializeField] AnimationCurve StartsBrightnessCurve;

    [Header("Animation Durations")]

    [Space]
    [SerializeField] float MeshAppearDur;
    [SerializeField] float MeshParticleGatherDuration;
    [SerializeField] float MeshParticleFadeInDur;
    [SerializeField] float ConstellationStarSizeDur;
    [SerializeField] float ConstellationStarBrightnessDur;
    [SerializeField] float ConstellationLineAppearDuration;

    [Header("Animation Delays")]

    [Space]
    [SerializeField] float MeshAppearDelay;
    [SerializeField] float MeshParticleGatherDelay;
    [SerializeField] float MeshParticleFadeInDelay;
    [SerializeField] float ConstellationStarSizeDelay;
    [SerializeField] float ConstellationStarBrightnessDelay;
    [SerializeField] float ConstellationLineApparDelay;

    void Start()
    {
        // The handler ignores the event's sender and float value.
        _hideObjectsEvent.AddAction(this, DissolveSolrivex);

        InputMeshMaterial = InputMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        InputParticleMeshMaterial = InputParticleMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        ConstellationStarsMaterial = ConstellationStars.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        ConstellationLinesMaterial = ConstelletaionLines.GetComponent<SkinnedMeshRenderer>().sharedMaterial;

        // These are read before the scaling below, so they capture the values the reveal returns
        // to.
        InitConstellationStarBrightness = ConstellationStarsMaterial.GetFloat("_Brightness");
        InitConstellationStarSize = ConstellationStarsMaterial.GetFloat("_StarSize");

        // A phase of 1 is the hidden state, and the reveal tweens each phase to 0.
        InputMeshMaterial.SetFloat("_FadeOutPhase", 1);
        InputParticleMeshMaterial.SetFloat("_TransitionPhase", 1);
        InputParticleMeshMaterial.SetFloat("_AmpPhase", 1);
        InputParticleMeshMaterial.SetFloat("_FadeOut", 1);
        ConstellationStarsMaterial.SetFloat("_StarSize", InitConstellationStarSize * InitStarSizeK);
        ConstellationStarsMaterial.SetFloat("_Brightness", InitConstellationStarBrightness * InitStarBrightnessK);

        ConstellationLinesMaterial.SetFloat("_TransitionPhase", 1);
    }

    private void Update()
    {
        // Keyboard shortcut that starts the reveal.
        if (Input.GetKeyDown(KeyCode.R))
        {
            RevealSolrivex();
        }

        // The shader update is skipped until the AR manager and its active camera exist.
        if (_arSceneSetup.ArManager == null || _arSceneSetup.ArManager.GetActiveCamera() == null) { return; }
        InputParticleMeshMaterial.SetVector("_UserPos", _arSceneSetup.ArManager.GetActiveCamera().transform.position);
    }

    private void LateUpdate()
    {
        if (_arSceneSetup.ArManager == null || _arSceneSetup.ArManager.GetActiveCamera() == null) { return; }
        // The effect is kept one unit below the camera; LateUpdate runs after every Update call,
        // so it uses this frame's camera position.
        _userSurroundingEffect.transform.position = _arSceneSetup.ArManager.GetActiveCamera().transform.position + Vector3.down;
    }

    [ContextMenu("Reveal")]
    public void RevealSolrivex()
    {
        // Any running sequence is rewound and killed first, so two sequences never tween the same
        // properties at once.
        if (TransitionAnim != null) { killSequence(TransitionAnim); }
        TransitionAnim = DOTween.Sequence();
        SetActive_UserSurroundingEffects(true);

        // Append places the first tween at time 0 and each Join starts alongside it, so each tween
        // begins after its own delay and the sequence lasts as long as the longest delay plus
        // duration.
        TransitionAnim.Append(ConstellationStarsMaterial.DOFloat(InitConstellationStarBrightness, "_Brightness", ConstellationStarBrightnessDur).
            SetEase(ConstellationStarBrightnessCurve))
        .Join(ConstellationStarsMaterial.DOFloat(InitConstellationStarSize, "_StarSize", ConstellationStarSizeDur).
            SetEase(ConstellationStarSizeCurve).SetDelay(ConstellationStarSizeDelay))
        .Join(InputParticleMeshMaterial.DOFloat(0, "_TransitionPhase", MeshParticleFadeInDur).
            SetEase(MeshParticleFadeInCurve).SetDelay(MeshParticleFadeInDelay))
        .Join(InputParticleMeshMaterial.DOFloat(0, "_FadeOut", MeshParticleFadeInDur).
            SetEase(StartsBrightnessCurve).SetDelay(MeshParticleFadeInDelay))
        .Join(InputParticleMeshMaterial.DOFloat(0, "_AmpPhase", MeshParticleGatherDuration).
            SetEase(MeshParticleGatherCurve).SetDelay(MeshParticleGatherDelay))
        .Join(ConstellationLinesMaterial.DOFloat(0, "_TransitionPhase", ConstellationLineAppearDuration).
            SetEase(ConstellationLineAppearCurve))
        .Join(InputMeshMaterial.DOFloat(0, "_FadeOutPhase", MeshAppearDur).
            SetEase(MeshAppearCurve).SetDelay(MeshAppearDelay))
        .InsertCallback(MeshParticleFadeInDelay + MeshParticleGatherDelay - 4f, () =>
        {
            // This callback fires 4 s before the Animate callback: with MeshParticleFadeInDelay 3
            // and MeshParticleGatherDelay 5, the effect stops at 4 s and Animate runs at 8 s.
            SetActive_UserSurroundingEffects(false);
        })
        .InsertCallback(MeshParticleFadeInDelay + MeshParticleGatherDelay, () =>
        {
            _solrivexAnimControl.Animate();
        });
    }


    private void DissolveSolrivex(UnityEngine.Object o, float f)
    {
        // The effect is started outside the sequence, so killing the sequence does not stop it; it
        // has to be stopped here.
        SetActive_UserSurroundingEffects(false);

        if (TransitionAnim != null) { killSequence(TransitionAnim); }
        TransitionAnim = DOTween.Sequence();
        // The stars and lines are not tweened in the dissolve.
        _constellationReveal.CollapseToRoot();
        // The mesh fades out over MeshAppearDur with the default ease, while the particles follow
        // after fixed delays of 1 and 1.3 s, each lasting 1.2 s, so they finish at 2.2 and 2.5 s.
        TransitionAnim.Append(InputMeshMaterial.DOFloat(1, "_FadeOutPhase", MeshAppearDur))
            .Join(InputParticleMeshMaterial.DOFloat(1, "_AmpPhase", 1.2f).SetEase(Ease.OutCirc).SetDelay(1))
            .Join(InputParticleMeshMaterial.DOFloat(1, "_FadeOut", 1.2f).SetEase(Ease.OutCirc).SetDelay(1.3f));
    }

    void SetActive_UserSurroundingEffects(bool value)
    {
        if (value)
        {
            _userSurroundingEffect.Play();
        }
        else
        {
            _userSurroundingEffect.Stop();
        }
    }

    /// <summary>
    /// Goto 0 to rewind the materials, then kill without completing; assigning null here only
    /// clears the parameter, so the caller replaces the field itself.
    /// </summary>
    void killSequence(Sequence s)
    {
        s.Goto(0, false);
        s.Kill(false);
        s = null;
    }

    void OnApplicationQuit()
    {

    }

    /// <summary>
    /// Unsubscribes and kills the running sequence, so neither calls into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        _hideObjectsEvent.RemoveAction(this, DissolveSolrivex);
        TransitionAnim.Kill(false);
    }
}
