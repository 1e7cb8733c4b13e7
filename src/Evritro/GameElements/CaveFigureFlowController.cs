/*
 * Moves the cave sequence forward through game events and coroutines. Each spawned figure
 * increments a counter, and certain counts launch a beam particle. The particle rises above the
 * figure, waits to be gazed at, raises the rock event, and then flies along a curve to the current
 * rock, where it explodes. When the rock count reaches three, the Solrivex trail spawns. After
 * that spawn finishes, the two universe-1 transition events trigger its animation and its
 * shrinking flight along the beam path.
 */
using System.Collections;
using DG.Tweening;
using Evritro.GameElements.Solrivex;
using Evritro.Networking;
using Temple.GameEvents;
using UnityEngine;

namespace Evritro.GameElements
{
    /// <summary>
    /// Runs the figure sequence: beam particles from chosen figures raise rocks, and the third
    /// raised rock spawns Solrivex, who later moves into the beam.
    /// </summary>
    public class CaveFigureFlowController : MonoBehaviour
    {
        [SerializeField]
        private FloatingRockController _floatingRockController;

        [SerializeField]
        [Header("Listen Events")]
        private GameEventTransform _onCaveFigureSpawned;

        [SerializeField]
        private GameEventInt _onRockRaised;

        [SerializeField]
        private GameEvent _onRequestTransitionToUniverse1;
        [SerializeField]
        private GameEvent _onTransitionToUniverse1;

        [Header ("Raise Events")]
        [SerializeField]
        private GameEvent _onRaiseRock;

        [SerializeField]
        private float _particleMoveSpeed = 3f;

        [SerializeField]
        [Header ("Effect stuff")]
        private ParticleSystem _toBeamParticlePrefab;

        [SerializeField]
        private ParticleSystem _explodeParticlePrefab;

        [SerializeField]
        private SolrivexWaypoint _beamWaypoint;

        [SerializeField]
        private Ease _particleMoveEase;

        [Header ("Solrivex")]
        [SerializeField]
        private SolrivexTrailController _solrivexTrailController;

        [SerializeField]
        private ParticleSystem _solrivexTrailParticleSystem;

        [SerializeField]
        private Transform _solrivexTransform;

        /// <summary>
        /// Never reset, so once Solrivex has spawned it stays spawned for the life of this
        /// component.
        /// </summary>
        private bool _solrivexSpawned;

        [SerializeField]
        private float _solrivexIntoLaserDuration = 2.5f;
        [SerializeField]
        private float _solrivexIntoLaserStartDelay = 1f;
        [SerializeField]
        private Ease _solrivexIntoLaserMoveEase;
        [SerializeField]
        private Ease _solrivexIntoLaserScaleEase;

        /// <summary>
        /// Not reset on disable, so the figure counts that trigger particles carry across
        /// re-enables.
        /// </summary>
        private int _figureCount;

        private void OnEnable()
        {
            _onCaveFigureSpawned.AddAction (this, OnCaveFigureSpawned);
            _onRockRaised.AddAction (this, OnRockRaised);

            _onRequestTransitionToUniverse1.AddAction (this, OnRequestTransitionToUniverse1);
            _onTransitionToUniverse1.AddAction (this, OnTransitionToUniverse1);
        }

        private void OnDisable ()
        {
            _onCaveFigureSpawned.RemoveAction (this, OnCaveFigureSpawned);
            _onRockRaised.RemoveAction (this, OnRockRaised);

            _onRequestTransitionToUniverse1.RemoveAction (this, OnRequestTransitionToUniverse1);
            _onTransitionToUniverse1.RemoveAction (this, OnTransitionToUniverse1);
        }

        private void OnCaveFigureSpawned (Object sender, Transform figure)
        {
            _figureCount++;

            // ToBeam particles spawn at figure 3, 5, and 8.
            if (_figureCount == 3 || _figureCount == 5 || _figureCount == 8)
            {
                StartCoroutine (ToBeamParticleCoroutine (figure));
            }
        }

        private IEnumerator ToBeamParticleCoroutine(Transform figure)
        {
            // Timeline after a qualifying figure: a 1.5 s delay, then spawn and a 2 m rise over
            // 2.5 s, with the gaze trigger enabled 1.5 s into the rise.
            yield return new WaitForSeconds (1.5f);
            // Spawned one unit along the figure's local up and parented to this controller rather
            // than to the figure.
            var ps = Instantiate (_toBeamParticlePrefab, figure.TransformPoint (Vector3.up), figure.rotation, transform);
            ps.gameObject.name = string.Format ("{0}_{1}",figure.gameObject.name, _toBeamParticlePrefab.gameObject.name);
            var trigger = ps.gameObject.GetComponent<GazeTrigger>();
            // The trigger stays inactive until the particle has partly risen, so a gaze in the
            // first 1.5 s does not count.
            trigger.Deactivate();

            var audioSource = ps.gameObject.GetComponent<AudioSource>();

            ps.transform.DOMoveY (figure.position.y + 2f, 2.5f).SetEase (Ease.OutSine);
            yield return new WaitForSeconds(1.5f);
            trigger.Activate();
            // In single player the coroutine waits up to 3 s for a gaze and then carries on. In
            // multiplayer it spends up to 6 s here, and the next loop then blocks until someone
            // gazes.
            var timer = 3f;
            if (EvritroNetworkManager.MultiPlayerActive) timer = 6f;
            while (!trigger.GazedAt && timer > 0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            if (EvritroNetworkManager.MultiPlayerActive)
            {
                while (!trigger.GazedAt)
                {
                    yield return null;
                }
            }

            if(audioSource != null)audioSource.Play();

            Vector3[] path = new Vector3[2];
            Vector3 pPos = ps.transform.position;
            // Read before the raise, whose listener moves the current rock on to the next one.
            path[1] = _floatingRockController.GetCurrentRock().position;

            //raise the tech mountain
            _onRaiseRock.Raise (this);
            
            // The control point is the midpoint, lifted 1–3 units and shifted up to ±1 sideways,
            // so each flight arcs differently. For example, a particle at (0,0,0) and a rock at
            // (4,0,0) give a control point near (2,2,0).
            path[0] = pPos + (path[1] - pPos)/2f + new Vector3 (Random.Range (-1f, 1f), Random.Range (1f, 3f), Random.Range (-1f, 1f));
            // Speed-based, so _particleMoveSpeed is in units per second and the flight takes
            // longer over longer distances.
            yield return ps.transform.DOPath (path,_particleMoveSpeed, PathType.CatmullRom, PathMode.Full3D)
                .SetSpeedBased ()
                .SetEase (_particleMoveEase)
                .WaitForCompletion ();

            Instantiate(_explodeParticlePrefab, ps.transform.position, ps.transform.rotation, transform);
            
            // The Destroy stop action removes the particle object after the scale-down and Stop,
            // once its remaining particles die.
            var psMain = ps.main;
            psMain.stopAction = ParticleSystemStopAction.Destroy;
            yield return ps.transform.DOScale (0f, 0.25f).WaitForCompletion ();
            ps.Stop();
        }

        private void OnRockRaised (Object sender, int amount)
        {
            // Only the exact count of 3 spawns Solrivex.
            if (amount == 3)
            {
                //spawn solrivex
                StartCoroutine (SpawnSolrivexCoroutine());
            }
        }

        private IEnumerator SpawnSolrivexCoroutine()
        {
            // The flag is set only after the trail spawn finishes, so a transition event that
            // arrives during the spawn is ignored.
            yield return StartCoroutine (_solrivexTrailController.SpawnTrailCoroutine (0.75f));
            _solrivexTrailController.SetVisibility (true);
            _solrivexSpawned = true;
        }

        private void OnRequestTransitionToUniverse1 (Object sender)
        {
            // Both transition handlers do nothing until Solrivex has finished spawning.
            if (_solrivexSpawned)
            {
                // The transition request only triggers the trail's animation; the movement itself
                // starts on the transition event.
                _solrivexTrailController.SetAnimatorTriggers ("tRaiseRock");
            }
        }

        private void OnTransitionToUniverse1 (Object sender)
        {
            if (_solrivexSpawned)
            {
                GoIntoTheLaser ();
            }
        }

        private void GoIntoTheLaser ()
        {
            // The trail visual is hidden and its particles play while the transform shrinks and
            // follows the beam path.
            _solrivexTrailController.SetVisibility (false);
            _solrivexTrailParticleSystem.Play ();
            var duration = _solrivexIntoLaserDuration;
            var delay = _solrivexIntoLaserStartDelay;
            var path = _beamWaypoint.GetPath ();
            // Scaling takes half the path duration, so Solrivex reaches 0.1 scale midway, e.g. 1.25
            // s into a 2.5 s move after the shared delay.
            _solrivexTransform.DOScale (0.1f, duration / 2f).SetEase (_solrivexIntoLaserScaleEase).SetDelay (delay);
            _solrivexTransform.DOPath (path, duration, PathType.CatmullRom, PathMode.Full3D)
                .SetEase (_solrivexIntoLaserMoveEase)
                .SetDelay (delay);
        }
    }
}
