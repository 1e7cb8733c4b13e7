/*
 * Plays a two-phase teleport transition when Space is pressed, when the Teleport menu command is
 * used, or when TeleportToNewLocation is called with a camera transform. A DOTween sequence first
 * tweens shader floats on the cached materials to scatter and fade the input mesh, the particle
 * mesh and the constellation. At its midpoint it calls SetTrailPath and poseSetter.UpdatePose,
 * then tweens the floats back to reveal everything. SetTrailPath raises events carrying the old
 * and new positions, uses SetRandomTeleport to pick a location different from the last one, and
 * animates the star trail. Starting a new transition rewinds and kills the one still running.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Temple.GameEvents;
using UnityEngine.AI;
using GoogleARCore;
using TMPro;



public class Teleport : MonoBehaviour
{
   
    [SerializeField, Header("Input Mesh and Transform"), Space]
    private Transform InputTransform;
    [SerializeField]
    private GameObject InputMesh, InputParticleMesh, ConstellationStars, ConstelletaionLines;
    [SerializeField]
    private SetPose poseSetter;
    [SerializeField]
    private Transform cameraPos;
    /// <summary>
    /// Each is taken from a SkinnedMeshRenderer's sharedMaterial, so the tweens change the shared
    /// material asset itself, and every renderer using that material shows the change.
    /// </summary>
    private Material InputMeshMaterial, InputParticleMeshMaterial, ConstellationStarsMaterial, ConstellationLinesMaterial;

    [SerializeField, Header("Transition Elements"), Space]
    private LineRenderer StarTrail;
    
    private Renderer StarTrailRenderer;
    /// <summary>
    /// Taken from Renderer.material, which gives the trail renderer its own material instance.
    /// TeleportToNewLocation tests this field for null to decide whether the materials still need
    /// fetching.
    /// </summary>
    private Material StarTrailMaterial;

    [SerializeField, Space, Header("Teleport Locations")]
    private Transform[] TeleportLocations;
    /// <summary>
    /// Index into TeleportLocations of the last chosen destination; prevIndex keeps it so that the
    /// next pick can differ.
    /// </summary>
    private int index;
    int prevIndex;

    /// <summary>
    /// Created empty in Start. Only its position is used, as the destination transform sent to
    /// target-destination listeners.
    /// </summary>
    private GameObject targetTransform;
   
    [Space, SerializeField, Header("Events"), Header("Animation")]
    GameEventTransform _RaiseOnCurrentDestination, _RaiseOnTargetDestination;
    [SerializeField]
    GameEvent _RaiseTranslateComet;
    [SerializeField]
    GameEventTransform _RaiseRotate;
   
    [Space]
    Sequence TransitionAnim, CometAnim;

    [SerializeField, Header("Animation Curves"), Space]
    //MESH CURVES
    [Header("Mesh Curves")]
    private AnimationCurve MeshDisappearCurve;
    [SerializeField]
    private AnimationCurve MeshAppearCurve;
    //PARTICLE MESH CURVES
    [ Header("Particle Mesh Curves"),Space]
    //Translation
    [SerializeField, Header("Translation")]
    private AnimationCurve MeshParticleCollapseCurve;
    //Amplitude
    [SerializeField, Header("Amplitude")]
    private AnimationCurve MeshParticleScatterCurve;
    [SerializeField]
    private AnimationCurve MeshParticleGatherCurve;
    //Fade
    [SerializeField, Header("Fade")]
    private AnimationCurve MeshParticleFadeOutCurve;
    [SerializeField]
    private AnimationCurve MeshParticleFadeInCurve;
    //STAR CURVES
    [SerializeField, Space, Header("Constellation Star Curves")]
    private AnimationCurve StarCollapseCurve;
    [SerializeField]
    private AnimationCurve StarSizeCurve;
    [SerializeField]
    private AnimationCurve StarSizeRevealCurve;
    //LINE CURVES
    [SerializeField, Header("Constellation Line Curves"), Space]
    private AnimationCurve ConstellationLineAppearCurve;
    [SerializeField]
    private AnimationCurve ConstellationLineDisAppearCurve;
    //TRAIL CURVES
    [SerializeField, Space, Header("Star Trail Curves")]
    private AnimationCurve StarTrailCurve;

    //ANIMATION DURATIONS
    [Header("Animation Durations"), Space]
    [SerializeField, Header("Mesh")]
    private float MeshAppearDur;
    [SerializeField]
    private float MeshDisappearDur;
  
    //Particle Mesh
    //Amplitude
    [Header("Particle Mesh"), Header("Amplitude")]
    [SerializeField]
    private float MeshParticleScatterDuration;
    [SerializeField]
    private float MeshParticleGatherDuration;
    //Fade
    [Header("Fade")]
    [SerializeField]
    private float MeshParticleFadeInDur;
    [SerializeField]
    private float MeshParticleFadeOutDur;
    [SerializeField, Space, Header("Constellation Stars")]
    private float ConstellationStarCollapseDur;
    [SerializeField]
    private float ConstellationStarSizeDur;

    [Header("Constellation Lines"), Space]
    [SerializeField]
    private float ConstellationLineAppearDuration;
    [SerializeField]
    private float ConstellationLineDisappearDur;

    [SerializeField, Header("Star Trail"), Space]
    private float StarTrailDur;

    [SerializeField, Space, Header("Mesh"), Header("Animation Delays")]
    private float MeshAppearDelay;
    [SerializeField]
    private float MeshDisappearDelay;
 
    //Particle Mesh
    [Header("Particle Mesh")]
    [SerializeField, Space]
    private float MeshParticleScatterDelay;
    
    [SerializeField]
    private float MeshParticleGatherDelay;
   
    [SerializeField]
    private float MeshParticleFadeInDelay;
   
    [SerializeField]
    private float MeshParticleFadeOutDelay;
  
    [Header("Constellation Stars")]
    [SerializeField, Space]
    private float ConstellationStarAppearDelay;
    [SerializeField]
    private float ConstellationStarDisappearDelay;
    [Header("Constellation Lines")]
    [SerializeField, Space]
    private float ConstellationLineApparDelay;
    [SerializeField]
    private float ConstellationLineDisappearDelay;

    
    [Header("Star Trail"), Space]
    [SerializeField]
    private float StarTrailDelay;
   
    void Start()
    {
       
            StarTrailRenderer = StarTrail.GetComponent<Renderer>();
            StarTrailMaterial = StarTrailRenderer.material;
           
            targetTransform = new GameObject();
            // Seeds prevIndex before any teleport. With 4 locations and Random.value 0.6, this is
            // RoundToInt(2.4) = 2, so the first pick redraws until it gets something other than 2.
            index = Mathf.RoundToInt(Random.value * TeleportLocations.Length);
            prevIndex = index;
            InputMeshMaterial = InputMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            InputParticleMeshMaterial = InputParticleMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            ConstellationStarsMaterial = ConstellationStars.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            ConstellationLinesMaterial = ConstelletaionLines.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        // Keyboard trigger; it passes the serialized cameraPos as the camera transform.
        if (Input.GetKeyDown(KeyCode.Space)) 
        {
           

            TeleportToNewLocation(cameraPos);
        }
    }
    // Context menu methods take no parameters, so the menu teleports as the keyboard trigger does.
    [ContextMenu("Teleport")]
    void TeleportFromMenu() => TeleportToNewLocation(cameraPos);

    public void TeleportToNewLocation(Transform arCameraTransform)
    {
        // Start may not have run yet, for example when the menu command is used, so the materials
        // are fetched here on demand.
        if (!StarTrailMaterial)
        {
           
           
            StarTrailRenderer = StarTrail.GetComponent<Renderer>();
            StarTrailMaterial = StarTrailRenderer.material;
          
          
            InputMeshMaterial = InputMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            InputParticleMeshMaterial = InputParticleMesh.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            ConstellationStarsMaterial = ConstellationStars.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            ConstellationLinesMaterial = ConstelletaionLines.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
        }

        // Kills the previous run's trail tween and resets the trail so this run's tween starts it
        // from 0.
        StarTrailMaterial.DOKill();
        StarTrailMaterial.SetFloat("_Phase", 0);
        // A second call while a transition is running rewinds and kills the old sequence, which
        // puts the material floats back at their starting values. This stops two sequences from
        // driving the same properties.
        if(TransitionAnim != null)
        {
            killSequence(TransitionAnim);
        }
        // DOTween starts the new sequence playing by default. Each Join below places its tween at
        // the time position of the element added just before it, so the hide group starts together
        // with the StopAnim callback at time zero.
        TransitionAnim = DOTween.Sequence();
        TransitionAnim.AppendCallback(poseSetter.StopAnim);

        //First The Input Particle Mesh Starts To Scatter
        TransitionAnim.Join(InputParticleMeshMaterial.DOFloat(1, "_AmpPhase", MeshParticleScatterDuration).SetEase(MeshParticleScatterCurve).SetDelay(MeshParticleScatterDelay));

        //Then The Input Particle Mesh Fades Out
        TransitionAnim.Join(InputParticleMeshMaterial.DOFloat(1, "_TransitionPhase", MeshParticleFadeOutDur).SetEase(MeshParticleFadeOutCurve).SetDelay(MeshParticleFadeOutDelay));

        //Then The Input Mesh Starts To Fade Out
        TransitionAnim.Join(InputMeshMaterial.DOFloat(1, "_FadeOutPhase", MeshDisappearDur).SetEase(MeshDisappearCurve).SetDelay(MeshDisappearDelay));

        //Then The Consellation Stars Start Collapsing
        TransitionAnim.Join(ConstellationStarsMaterial.DOFloat(1, "_TransitionPhase", ConstellationStarCollapseDur).SetEase(StarCollapseCurve).SetDelay(ConstellationStarDisappearDelay));

       //Then The Constellation Lines Fade Out
        TransitionAnim.Join(ConstellationLinesMaterial.DOFloat(1, "_TransitionPhase", ConstellationLineDisappearDur).SetEase(ConstellationLineDisAppearCurve).SetDelay(ConstellationLineDisappearDelay));

        //Then The Constellation Stars Start Shrinking
        TransitionAnim.Join(ConstellationStarsMaterial.DOFloat(0, "_StarSize", ConstellationStarSizeDur).SetEase(StarSizeCurve).SetDelay(ConstellationStarDisappearDelay));
        // AppendCallback places this at the end of the sequence so far. The destination therefore
        // switches only after the longest hide tween has ended, while everything is hidden. The
        // lambda keeps the camera transform passed to this call.
        TransitionAnim.AppendCallback(() => SetTrailPath(arCameraTransform));
        // Appended at the same end point, so the pose update and the reveal tweens joined after it
        // all start at the midpoint.
        TransitionAnim.AppendCallback(poseSetter.UpdatePose);
        //Then The Constellation Stars Grow Again
        TransitionAnim.Join(ConstellationStarsMaterial.DOFloat(1, "_StarSize", ConstellationStarSizeDur).SetEase(StarSizeRevealCurve).SetDelay(ConstellationStarAppearDelay));

        //Then The Input Particle Mesh Starts Gathering
        TransitionAnim.Join(InputParticleMeshMaterial.DOFloat(0, "_AmpPhase", MeshParticleGatherDuration).SetEase(MeshParticleGatherCurve).SetDelay(MeshParticleGatherDelay));
        //Then The Input Particle Mesh Fades In
        TransitionAnim.Join(InputParticleMeshMaterial.DOFloat(0, "_TransitionPhase", MeshParticleFadeInDur).SetEase(MeshParticleFadeInCurve).SetDelay(MeshParticleFadeInDelay));
        //Then Then The Input Mesh Fades In
        TransitionAnim.Join(InputMeshMaterial.DOFloat(0, "_FadeOutPhase", MeshAppearDur).SetEase(MeshAppearCurve).SetDelay(MeshAppearDelay));
      
        //Then The Constellation Lines Fade In
        TransitionAnim.Join(ConstellationLinesMaterial.DOFloat(0, "_TransitionPhase", ConstellationLineAppearDuration).SetEase(ConstellationLineAppearCurve).SetDelay(ConstellationLineApparDelay));
        // Zero duration, so the stars' collapse snaps back to 0 at the midpoint instead of
        // animating.
        TransitionAnim.Join(ConstellationStarsMaterial.DOFloat(0, "_TransitionPhase", 0));
        TransitionAnim.Join(ConstellationStarsMaterial.DOFloat(1, "_StarSize", ConstellationStarSizeDur).SetEase(StarSizeRevealCurve).SetDelay(ConstellationStarAppearDelay));


    }
    /// <summary>
    /// Raises the current destination before SetRandomTeleport moves InputTransform. Listeners that
    /// read the position at once, such as TranslateStar, therefore get the old position. It then
    /// sends the rotate and target events, and finally the translate event, which uses both points.
    /// </summary>
    void SetTrailPath(Transform arCameraTransform)
    {
        _RaiseOnCurrentDestination.Raise(this, InputTransform);
      
        SetRandomTeleport();
        _RaiseRotate.Raise(this, arCameraTransform);
        _RaiseOnTargetDestination.Raise(this, targetTransform.transform);
        _RaiseTranslateComet.Raise(this);
        // This trail tween is not part of TransitionAnim. The DOKill on StarTrailMaterial at the
        // start of the next transition stops it if it is still running.
        StarTrailMaterial.DOFloat(1, "_Phase", StarTrailDur).SetEase(StarTrailCurve);


    }
    /// <summary>
    /// Draws an index from 0 to Length-1 by rounding; for 3 locations, Random.value 0.8 gives
    /// RoundToInt(1.6) = 2. It redraws while the index matches prevIndex, but only when there is
    /// more than one location, so a single location is simply picked again.
    /// </summary>
    public void SetRandomTeleport()
    {
        index = Mathf.RoundToInt((Random.value * (TeleportLocations.Length-1)));
        if(index == prevIndex)
        {
            while (index == prevIndex && TeleportLocations.Length > 1)
            {
                index = Mathf.RoundToInt((Random.value * (TeleportLocations.Length - 1)));
            }
        }
        // Both the helper object and InputTransform move to the chosen location's position; the
        // rotation is not copied.
        targetTransform.transform.position = TeleportLocations[index].position;
        InputTransform.position = targetTransform.transform.position;
        prevIndex = index;
       
    }
     void killSequence(Sequence s)
    {
        // Rewinds the materials first; Goto does nothing on a killed sequence.
        s.Goto(0);
        s.Kill();
        
        s = null;
        
    }

    void OnApplicationQuit()
    {
    }
}
