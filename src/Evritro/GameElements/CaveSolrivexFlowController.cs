/*
 * Runs a Solrivex sequence in a cave, driven by figure-spawn events: each spawned figure is
 * queued, and the first one starts a single coroutine that places the Solrivex beside it and shows
 * it. The coroutine then moves it from figure to figure, looking at each for a shorter time than
 * the last, and travels along the nearest waypoint's path to the current rock. There it raises
 * rocks and then either goes into the laser or fades out. The figure queue and _solrivexCoroutine
 * are shared between the event handler and the coroutine, and a non-null coroutine field means a
 * flow is already running. A transition-to-universe event sends an already spawned Solrivex into
 * the laser.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Evritro.GameElements.Solrivex;
using Evritro.GameElements.Humanoids;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    public class CaveSolrivexFlowController : MonoBehaviour
    {
        [Header( "Solrivex Animator" )]
        [SerializeField]
        private float _solrivexAnimationSpeedNormal = 0.8f;

        /// <summary>
        /// Scales the particle lifetimes of the movement trail; DoSolrivexWarp multiplies every
        /// warp duration by it.
        /// </summary>
        [SerializeField] [Range( 0.5f, 2f )]
        private float _movementTrailsDurationModifier = 1f;

        [SerializeField]
        private float _solrivexMoveSpeed = 5f;

        [SerializeField]
        private float _solrivexIntoLaserDuration = 10f;

        [SerializeField]
        private float _solrivexIntoLaserDelay = 1f;

        [SerializeField]
        private FloatingRockController _floatingRockController;

        [SerializeField]
        private SolrivexTrailController _solrivexTrailController;


        [Header( "Other Stuff" )]
        [SerializeField]
        private float _startDelay = 1f;
        
        /// <summary>
        /// How far beyond a figure the Solrivex stops, measured along the line running outward from
        /// this controller's position through the figure.
        /// </summary>
        [SerializeField]
        private float _distanceFromFigure = 3f;
        
        [SerializeField]
        private float _lookAtFigureDuration = 3f;
        
        /// <summary>
        /// Caps both how many figures the queue holds and how many figures a single flow visits.
        /// </summary>
        [SerializeField]
        private int _maxFiguresToVisit = 3;
        
        /// <summary>
        /// Multiplies the look duration after each visit; with 3 s and 0.5, the looks last 3, 1.5
        /// and 0.75 s.
        /// </summary>
        [SerializeField] [Range( 0.25f, 1f )]
        private float _loseInterestInFiguresModifier = 0.5f;
        
        /// <summary>
        /// Multiplies the Solrivex scale after each finished rock step that does not end the flow.
        /// </summary>
        [SerializeField][Range(1f, 3f)]
        private float _solrivexGrowthPerRockModifier = 1.5f;

        [SerializeField]
        private bool _raiseMultipleRocksIfAble = true;
        
        [SerializeField]
        private bool _waitUntilGazeBeforeRockInteraction = true;
        
        [SerializeField]
        private bool _goIntoTheLaserAfterEveryStep = true;
        
        [SerializeField]
        private bool _autoRestartIfFiguresQueuedDuringRockRaising = true;

        [Header("Events")]
        [SerializeField]
        private GameEvent _onTransitionToUniverse;
        [SerializeField]
        private GameEventTransform _onCaveFigureSpawned;
        
        
        [Header( "Childish Solrivex" )]
        [SerializeField]
        private Transform _solrivexTransform;

        [SerializeField]
        private HumanoidLookAt _solrivexLookAt;

        [SerializeField]
        private GazeTrigger _solrivexGazeTrigger;

        [Header( "Solrivex Particle FX" )]
        [SerializeField]
        private ParticleSystem _movementTrailsParticleSystem;

        [Header( "Solrivex Sound FX" )]
        [SerializeField]
        private AudioSource _dematerializeAudioSource;

        [SerializeField]
        private AudioSource _movementAudioSource;

        [Header( "Solrivex Tweenz" )]
        [SerializeField]
        private SolrivexWaypoint[] _solrivexCaveWaypoints;
        
        [SerializeField]
        private SolrivexWaypoint _solrivexLaserWaypoint;
        
        [SerializeField]
        private Ease _solrivexMoveEasing;
        
        [SerializeField]
        private Ease _solrivexTurnEasing;
        
        [SerializeField]
        private Ease _solrivexIntoLaserMoveEasing;
        
        [SerializeField]
        private Ease _solrivexIntoLaserScaleEasing;

        
        /// <summary>
        /// Cached in Awake so DoSolrivexWarp can set the trail's start lifetime on this module each
        /// time.
        /// </summary>
        private ParticleSystem.MainModule _movementTrailsParticleSystemMainModule;

        private void Awake()
        {
            // The Solrivex starts hidden and cannot be gazed at until a flow brings it out.
            _solrivexGazeTrigger.Deactivate();

            _solrivexTransform.gameObject.SetActive( false );

            _movementTrailsParticleSystemMainModule = _movementTrailsParticleSystem.main;
        }

        private void OnEnable()
        {
            _onCaveFigureSpawned.AddAction( this, OnCaveFigureSpawned );
            _onTransitionToUniverse.AddAction( this, OnTransitionToUniverse );
        }

        private void OnDisable()
        {
            _onCaveFigureSpawned.RemoveAction( this, OnCaveFigureSpawned );
            _onTransitionToUniverse.RemoveAction( this, OnTransitionToUniverse );
        }

        /// <summary>
        /// Returns the fade time reported by the trail controller, which callers use as a wait; the
        /// dematerialize sound plays only for non-instant changes.
        /// </summary>
        private float SetSolrivexVisibility( bool enabled, bool instant = false )
        {
            if( !instant )
                _dematerializeAudioSource.Play();

            return _solrivexTrailController.SetVisibility( enabled, instant );
        }

        private void OnCaveFigureSpawned( Object sender, Transform figure )
        {
            StartSolrivexFlow( figure );
        }

        private void OnTransitionToUniverse( object sender )
        {
            // Nothing happens before the trail has been spawned once, and a running flow coroutine
            // is not stopped.
            if( _solrivexSpawned )
                GoIntoTheLaser();
        }
        
        private float GoIntoTheLaser()
        {
            // Kept so the size can be restored once the laser path finishes, which undoes both the
            // 0.1 shrink and any earlier rock growth.
            float originalScale = _solrivexTransform.localScale.x;

            SetSolrivexVisibility( false, false );

            float dist;
            
            Vector3[] path = _solrivexLaserWaypoint.GetPath( out dist );
            // The trail duration is divided here and multiplied again inside DoSolrivexWarp, so
            // the particles last as long as the laser move.
            DoSolrivexWarp( true, _solrivexIntoLaserDuration / _movementTrailsDurationModifier );

            // Shrinks over the first half of the path, and both tweens start after the same delay.
            _solrivexTransform.DOScale( 0.1f, _solrivexIntoLaserDuration / 2 ).SetEase( _solrivexIntoLaserScaleEasing ).SetDelay( _solrivexIntoLaserDelay );
            
            _solrivexTransform.DOPath( path, _solrivexIntoLaserDuration, PathType.CatmullRom )
                .SetEase( _solrivexIntoLaserMoveEasing ).SetDelay( _solrivexIntoLaserDelay )
                .OnComplete( () => { _solrivexTransform.localScale = Vector3.one * originalScale; } );

            // Only the path duration is returned, but the tweens also wait _solrivexIntoLaserDelay
            // first, so callers add their own extra wait after this value.
            return _solrivexIntoLaserDuration;
        }
        
        private List<Transform> _caveFiguresToVisit;
        private Coroutine _solrivexCoroutine;

        /// <summary>
        /// Duplicate figures are ignored, and figures beyond the cap are dropped, yet a dropped
        /// figure can still start a new flow at its position when none is running.
        /// </summary>
        private void StartSolrivexFlow( Transform caveFigureTransform )
        {
            _caveFiguresToVisit ??= new List<Transform>();

            if( _caveFiguresToVisit.Contains( caveFigureTransform ) )
                return;

            if( _caveFiguresToVisit.Count < _maxFiguresToVisit )
                _caveFiguresToVisit.Add( caveFigureTransform );

            if( _solrivexCoroutine == null )
                _solrivexCoroutine = StartCoroutine( SolrivexFlowCoroutine( caveFigureTransform.position ) );
        }

        /// <summary>
        /// Increases by one on each rock raising, so the animator gets the dance values 1, 2, 3 and
        /// so on.
        /// </summary>
        private int _dance;
        
        private bool _solrivexSpawned = false;
        
        private IEnumerator SolrivexFlowCoroutine( Vector3 spawnPosition )
        {
            float solrivexAttentionSpan = _lookAtFigureDuration;
            int visitedFigures = 0;
            
            yield return new WaitForSeconds( _startDelay );
            
            // Pushes the start point outward from this controller; for a figure at (4,0,0), a
            // controller at the origin and a distance of 3, the Solrivex appears at (7,0,0).
            spawnPosition += (spawnPosition - transform.position).normalized * _distanceFromFigure;
            _solrivexTransform.position = spawnPosition;
            
            // A zero duration makes the turn instant, and the Y constraint keeps it a turn about
            // the vertical axis only.
            _solrivexTransform.DOLookAt( transform.position, 0f, AxisConstraint.Y );

            if( !_solrivexTrailController.SpawnedTrail )
            {
              // The trail is spawned only on the first flow, and later flows just make it visible
              // again.
              yield return StartCoroutine( _solrivexTrailController.SpawnTrailCoroutine( _solrivexAnimationSpeedNormal ) );
              _solrivexSpawned = true;
            }

            SetSolrivexVisibility( true, false );

            yield return new WaitForSeconds( 1f );

            // Figures that spawn during the loop are appended to the queue and get visited in the
            // same pass.
            while( _caveFiguresToVisit.Count > 0 && visitedFigures < _maxFiguresToVisit )
            {
                Transform fig = _caveFiguresToVisit[0];
                _caveFiguresToVisit.RemoveAt( 0 );

                // Queued figures may have been destroyed, and Unity's null check catches those.
                if( fig == null )
                    continue;

                Vector3 targetPosition = fig.position + (fig.position - transform.position).normalized * _distanceFromFigure;

                Vector3 figPosition = fig.position;
                
                Vector3 nearestWaypointPosition = GetNearestSolrivexWaypoint( figPosition ).transform.position;
                // Steps half the Solrivex-to-waypoint offset further away from the waypoint; with
                // the Solrivex at the origin and the waypoint at (4,0,0), the path first bends
                // through (-2,0,0).
                Vector3 midPosition = _solrivexTransform.position + (_solrivexTransform.position - nearestWaypointPosition) / 2;

                Vector3[] path = new[] { midPosition, targetPosition };

                // The figure that started the flow normally yields the spawn position again, so
                // the Solrivex only turns to look without travelling.
                if( targetPosition != spawnPosition )
                {
                    // The trail lasts a quarter longer than a straight-line trip; 10 units at
                    // speed 5 gives 2.5 s.
                    float duration = Vector3.Distance(_solrivexTransform.position, targetPosition) / _solrivexMoveSpeed * 1.25f;
                    DoSolrivexWarp( true, duration );

                    Quaternion targetRotation = FlatLookAtRotation( targetPosition, figPosition );
                    _solrivexTransform.DORotate( targetRotation.eulerAngles, 0.5f ).SetEase( _solrivexTurnEasing );
                    
                    // SetSpeedBased turns the second argument into units per second, so the travel
                    // time depends on the path length.
                    yield return _solrivexTransform
                        .DOPath( path, _solrivexMoveSpeed, PathType.Linear ).SetSpeedBased().SetEase( _solrivexMoveEasing ).WaitForCompletion();
                    
                    DoSolrivexWarp( false );
                }

                // The figure can be destroyed while the Solrivex is moving, so it is checked again
                // before the look.
                if( fig == null )
                    continue;
                
                _solrivexLookAt.SetLookAtEnabled( true, fig );
                yield return new WaitForSeconds( solrivexAttentionSpan );

                _solrivexLookAt.SetLookAtEnabled( false );

                yield return new WaitForSeconds( 1f );

                solrivexAttentionSpan *= _loseInterestInFiguresModifier;
                visitedFigures++;
            }

            if( visitedFigures > 0 )
            {
                Transform rock = _floatingRockController.GetCurrentRock();

                float dist = 0f;
                // The nearest waypoint is chosen from the Solrivex's current position, and that
                // waypoint's own path leads to the rock.
                Vector3[] path = GetNearestSolrivexWaypoint(_solrivexTransform.position).GetPath( out dist );
                DoSolrivexWarp( true, dist / _solrivexMoveSpeed );

                Quaternion targetRotation = FlatLookAtRotation( path[path.Length - 1], rock.position );
                // The turn takes half the travel time and aims from the path's end point at the
                // rock.
                _solrivexTransform.DORotate( targetRotation.eulerAngles, dist / _solrivexMoveSpeed / 2f, RotateMode.FastBeyond360 ).SetEase( _solrivexTurnEasing );
                
                yield return _solrivexTransform.DOPath( path, _solrivexMoveSpeed, PathType.CatmullRom ).SetSpeedBased().SetEase( _solrivexMoveEasing ).WaitForCompletion();
                
                DoSolrivexWarp( false );

                yield return new WaitForSeconds( 1f );

                if( _waitUntilGazeBeforeRockInteraction )
                {
                    _solrivexGazeTrigger.Activate();
                    
                    // Polls once per frame until the player looks at the Solrivex, with no
                    // timeout.
                    while( !_solrivexGazeTrigger.GazedAt )
                        yield return new WaitForEndOfFrame();
                    
                    _solrivexGazeTrigger.Deactivate();
                }

                _solrivexTrailController.SetAnimatorTriggers( "tRaiseRock" );
                _solrivexTrailController.SetAnimatorDance( ++_dance );

                // With multiple rocks, one rock is raised per visited figure plus one per figure
                // still queued.
                yield return StartCoroutine( _floatingRockController.ActivateRocksCoroutine( _raiseMultipleRocksIfAble ? visitedFigures + _caveFiguresToVisit.Count : 1 ) );
                
                yield return new WaitForSeconds( 3 );

                // Once all rocks are done the flow ends here and _solrivexCoroutine stays set, so
                // later figures only queue and start no new flow.
                if( _floatingRockController.RocksCompleted )
                    yield break;

                if( _goIntoTheLaserAfterEveryStep )
                {
                    yield return new WaitForSeconds( GoIntoTheLaser() );
                    yield return new WaitForSeconds( 1f );
                }
                else
                {
                    yield return new WaitForSeconds( SetSolrivexVisibility( false ) );
                }
                
                if (_autoRestartIfFiguresQueuedDuringRockRaising)
                {
                    Transform fig = null;
                    // Leading destroyed entries are dropped, and the first live figure stays in
                    // the queue so the new flow visits it first.
                    while (_caveFiguresToVisit.Count > 0 && fig == null)
                    {
                        fig = _caveFiguresToVisit[0];
                        if( fig == null ) _caveFiguresToVisit.RemoveAt( 0 );
                    }

                    if (fig == null)
                        _solrivexCoroutine = null;
                    else
                        _solrivexCoroutine = StartCoroutine(SolrivexFlowCoroutine(fig.position));
                }
                else
                {
                    _caveFiguresToVisit.Clear();
                    _solrivexCoroutine = null;
                }
                
                // Applied after a restarted coroutine has reached its start-delay wait, so the
                // larger scale is already in place when it places the Solrivex.
                _solrivexTransform.localScale *= _solrivexGrowthPerRockModifier;
            }
            else
            {
                // No figure was visited, so the Solrivex fades out and the flow resets for the
                // next spawn event.
                yield return new WaitForSeconds( SetSolrivexVisibility( false ) );
                
                _caveFiguresToVisit.Clear();
                _solrivexCoroutine = null;
            }
        }

        private void DoSolrivexWarp( bool enabled, float duration = 0.5f )
        {
            // The Solrivex is hidden while warping and shown again when the warp ends.
            SetSolrivexVisibility( !enabled );

            if( enabled )
            {
                duration *= _movementTrailsDurationModifier;
                // Lifetimes spread from 80% to 100% of the scaled duration; a 2.5 s warp with a
                // modifier of 1 gives 2.0 to 2.5 s.
                _movementTrailsParticleSystemMainModule.startLifetime = new ParticleSystem.MinMaxCurve( duration * 0.8f, duration );
                _movementTrailsParticleSystem.Play();
                _movementAudioSource.Play();
            }
        }

        /// <summary>
        /// Returns null for an empty array, and on equal distances the earlier waypoint wins
        /// because the comparison is strict.
        /// </summary>
        private SolrivexWaypoint GetNearestSolrivexWaypoint( Vector3 position )
        {
            float nearestDistance = float.PositiveInfinity;
            SolrivexWaypoint nearestWaypoint = null;

            for( int i = 0; i < _solrivexCaveWaypoints.Length; i++ )
            {
                float distance = Vector3.Distance(_solrivexCaveWaypoints[i].transform.position, position);

                if( distance < nearestDistance )
                {
                    nearestDistance = distance;
                    nearestWaypoint = _solrivexCaveWaypoints[i];
                }
            }

            return nearestWaypoint;
        }

        private Quaternion FlatLookAtRotation( Vector3 pos, Vector3 target )
        {
            // Zeroing both heights yields a yaw-only rotation, so the Solrivex never tilts toward
            // targets above or below it.
            pos.y = target.y = 0;
            return Quaternion.LookRotation( target - pos );
        }
    }
}
