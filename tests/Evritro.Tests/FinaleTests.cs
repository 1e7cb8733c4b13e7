/*
 * Plays the two cave finales and Solrivex's part in them from start to end. Each test loads a
 * CaveScene whose callback builds the finale's objects and wires the controllers by field name.
 * The test then places the portal, raises figure-spawn and gaze events, and runs simulated
 * seconds. Along the way it checks Solrivex's position, rock heights, raised-rock numbers and
 * transition requests. _rocks and _trail are filled inside that build callback, so Main can be
 * read only after LoadCave has run. A gaze is simulated by sending OnTriggerEnter with a collider
 * tagged "Gaze".
 */
using System.Linq;
using Evritro.GameElements;
using Evritro.GameElements.Humanoids;
using Evritro.GameElements.Solrivex;
using Evritro.VisualEffects;
using Temple.GameEvents;
using UnityEngine;
using Xunit;
using static Evritro.Peer.SceneParts;
using static Evritro.Tests.Scene;

namespace Evritro.Tests
{
    /// <summary>Jobs 30 and 31: the rocks, Solrivex and the two cave finales.</summary>
    public class FinaleTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own CaveScene.
        /// </summary>
        private readonly CaveScene _s = new CaveScene();
        /// <summary>
        /// Filled through the out parameter of CaveScene.Rocks during the build; rock i here
        /// matches raised number i + 1 in the asserts.
        /// </summary>
        private Transform[] _rocks;
        private SolrivexTrailController _trail;
        /// <summary>
        /// Solrivex's first child, whose position, activity and scale the tests track; it is valid
        /// only once _trail is set.
        /// </summary>
        private Transform Main => _trail.transform.GetChild(0);

        /// <summary>The player's gaze, the collider the gaze triggers wait for.</summary>
        private static Collider Gaze()
        {
            var gaze = new GameObject("Gaze") { tag = "Gaze" };
            return gaze.AddComponent<BoxCollider>();
        }

        /// <summary>
        /// Passes when the two points are within 0.01 of each other, and prints both on failure.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

        private GazeTrigger GazeTarget(GameObject parent)
        {
            // The trigger and its BoxCollider sit on a child named GazeTarget under parent.
            var go = Go("GazeTarget", parent);
            return Add<GazeTrigger>(go, ("_collider", go.AddComponent<BoxCollider>()));
        }

        private FloatingRockController RockController(GameObject finale)
        {
            var go = Go("Rocks", finale);
            // The laser waypoints run from (0, 3, 6) up to (0, 10, 6). The rocks' own BoxCollider
            // is the gaze collider that the second test triggers.
            return Add<FloatingRockController>(go, ("_magicRocks", CaveScene.Rocks<FloatingRockController.MagicRock>(go, out _rocks)),
                ("_onRaiseMagicRock", Ev("RaiseRock")), ("_onMagicRockRaised", Ev<GameEventInt>("RockRaised")),
                ("_requestTransitionToUniverse1", Ev("RequestU1")), ("_gazeCollider", go.AddComponent<BoxCollider>()), ("_gazeAcceleration", 1f),
                ("_laserWaypoint", CaveScene.Waypoints(go, new Vector3(0, 3, 6), new Vector3(0, 10, 6))));
        }

        /// <summary>
        /// A beam prefab that carries a box collider, a GazeTrigger and an audio source.
        /// </summary>
        private static ParticleSystem BeamParticle() => Particles("ToBeam", typeof(BoxCollider), typeof(GazeTrigger), typeof(AudioSource));

        [Fact]
        public void SolrivexVisitsAFigureAwaitsAGlanceRaisesARockAndFliesIntoTheLaser()
        {
            FloatingRockController rocks = null;
            HumanoidLookAt lookAt = null;
            GazeTrigger glance = null;
            _s.LoadCave(cave =>
            {
                var finale = Go("Finale", cave);
                rocks = RockController(finale);
                _trail = CaveScene.Solrivex(finale);
                lookAt = Add<HumanoidLookAt>(Main, ("_lookAtOffset", new Vector3(0, 1.5f, 0)));
                glance = GazeTarget(Main.gameObject);
                Add<CaveSolrivexFlowController>(finale, ("_floatingRockController", rocks), ("_solrivexTrailController", _trail),
                    ("_onTransitionToUniverse", Ev("ToUniverse1")), ("_onCaveFigureSpawned", CaveScene.FigureSpawned),
                    ("_solrivexTransform", Main), ("_solrivexLookAt", lookAt), ("_solrivexGazeTrigger", glance),
                    ("_solrivexCaveWaypoints", new[] { CaveScene.Waypoints(finale, new Vector3(3, 0, 5), new Vector3(0, 0, 5)) }),
                    ("_solrivexLaserWaypoint", CaveScene.Waypoints(finale, new Vector3(0, 0, 4), new Vector3(0, 6, 4))));
            });
            _s.PlacePortal();
            // Before any figure appears, Solrivex's body stays inactive.
            Assert.False(Main.gameObject.activeSelf);
            var raised = Heard(Ev<GameEventInt>("RockRaised"));
            var figure = Go("Dancer", _s.Cave, new Vector3(2, 0, 3)).transform;
            // The figure is at (2, 0, 3). Three seconds later Solrivex must stand 3 units further
            // out along the same line from the origin: (2, 0, 3) + (2, 0, 3) / √13 × 3 ≈ (3.66, 0,
            // 5.50).
            CaveScene.FigureSpawned.Raise(null, figure);

            EngineHost.RunSeconds(3);
            Assert.True(Main.gameObject.activeSelf);
            Near(figure.position + figure.position.normalized * 3, Main.position);
            Assert.Same(figure, lookAt.LookAtTarget);
            Assert.True(EngineHost.Get<bool>(lookAt, "_lookAtEnabled"));
            // OnAnimatorIK is sent by hand for 150 frames, since no animator calls it. This lets
            // the look-at point settle 1.5 above the figure.
            for (var i = 0; i < 150; i++)
            {
                EngineHost.RunFrames(1);
                TestWorld.Message(lookAt, "OnAnimatorIK");
            }
            Near(figure.position + new Vector3(0, 1.5f, 0), EngineHost.Get<Vector3>(lookAt, "_lookAtPosition"));
            // 3.5 s later the look-at is off, Solrivex is at the last cave waypoint (0, 0, 5), and
            // the glance trigger waits, with no rock raised yet.
            EngineHost.RunSeconds(3.5f);
            Assert.False(EngineHost.Get<bool>(lookAt, "_lookAtEnabled"));
            Near(new Vector3(0, 0, 5), Main.position);
            Assert.True(glance.IsActive);
            Assert.Empty(raised);

            // 2.5 s after the glance, rock 0 has been raised (number 1) and is between 1 and 1.5
            // up. Rock 1 is still at 0, and the glance trigger is off.
            glance.SendMessage("OnTriggerEnter", Gaze());
            EngineHost.RunSeconds(2.5f);
            Assert.Equal(new[] { 1 }, raised);
            Assert.InRange(_rocks[0].localPosition.y, 1f, 1.5f);
            Assert.Equal(0f, _rocks[1].localPosition.y);
            Assert.True(Main.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("tRaiseRock")));
            Assert.False(glance.IsActive);
            // 14 s later Solrivex has reached the end of the laser waypoints at (0, 6, 4).
            EngineHost.RunSeconds(14);
            Near(new Vector3(0, 6, 4), Main.position);
            NoExceptions();
        }

        [Fact]
        public void TheEighthFiguresBeamFliesToTheLastRockAndTheRocksGazeSendsSolrivexIntoTheLaser()
        {
            FloatingRockController rocks = null;
            CaveFigureFlowController flow = null;
            _s.LoadCave(cave =>
            {
                var finale = Go("Finale", cave);
                rocks = RockController(finale);
                _trail = CaveScene.Solrivex(finale);
                flow = Add<CaveFigureFlowController>(finale, ("_floatingRockController", rocks), ("_onCaveFigureSpawned", CaveScene.FigureSpawned),
                    ("_onRockRaised", Ev<GameEventInt>("RockRaised")), ("_onRequestTransitionToUniverse1", Ev("RequestU1")),
                    ("_onTransitionToUniverse1", Ev("ToUniverse1")), ("_onRaiseRock", Ev("RaiseRock")),
                    ("_toBeamParticlePrefab", BeamParticle()), ("_explodeParticlePrefab", Particles("Explode")),
                    ("_beamWaypoint", CaveScene.Waypoints(finale, new Vector3(0, 0, 4), new Vector3(0, 6, 4))),
                    ("_solrivexTrailController", _trail), ("_solrivexTransform", Main));
            });
            _s.PlacePortal();
            var raised = Heard(Ev<GameEventInt>("RockRaised"));
            var requests = Count(Ev("RequestU1"));
            // The rocks' positions before any of them rises, compared with the explosion positions
            // below.
            var floor = _rocks.Select(r => r.position).ToArray();
            // Eight figures spawn 2 s apart, at x from -4 to 3.
            for (var i = 0; i < 8; i++)
            {
                CaveScene.FigureSpawned.Raise(null, Go("Figure" + i, _s.Cave, new Vector3(i - 4, 0, 2)).transform);
                EngineHost.RunSeconds(2);
            }
            EngineHost.RunSeconds(12);
            // Eight figures raise only three rocks, numbered 1 to 3.
            Assert.Equal(new[] { 1, 2, 3 }, raised);
            var explosions = flow.GetComponentsInChildren<ParticleSystem>().Where(p => p.name == "Explode(Clone)").Select(p => p.transform.position).ToArray();
            Assert.Equal(3, explosions.Length);
            // Zip pairs them in order, so the i-th explosion must be where the i-th rock stood
            // before it rose.
            foreach (var (rock, explosion) in floor.Zip(explosions)) Near(rock, explosion);
            Assert.True(_trail.SpawnedTrail);
            Assert.True(Main.gameObject.activeSelf);

            // The gaze enters the rock controller's own collider, and 1.2 s later exactly one
            // Universe 1 request has been raised.
            rocks.SendMessage("OnTriggerEnter", Gaze());
            EngineHost.RunSeconds(1.2f);
            Assert.Equal(1, requests());
            Assert.True(Main.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("tRaiseRock")));
            EngineHost.RunSeconds(3);
            Assert.All(_rocks, r => Assert.False(r.gameObject.activeSelf));

            // 3.6 s after ToUniverse1, Solrivex is at the beam's end (0, 6, 4) and shrunk to a
            // scale of 0.1.
            Ev("ToUniverse1").Raise(null);
            EngineHost.RunSeconds(3.6f);
            Near(new Vector3(0, 6, 4), Main.position);
            Assert.Equal(0.1f, Main.localScale.x, 3);
            NoExceptions();
        }

        [Fact]
        public void FloatingRocksRiseAndASteadyGazeSpinsThemAwayWhateverElseLeavesTheirTrigger()
        {
            FloatingRocks rocks = null;
            _s.LoadCave(cave =>
            {
                var group = Go("FloatingRocks", cave);
                // Three rocks are parented under the group, and the laser controller comes from
                // the loaded cave.
                rocks = Add<FloatingRocks>(group, ("_rocks", Enumerable.Range(0, 3).Select(i => Go("Rock" + i, group).transform).ToArray()),
                    ("_rockGroup", group.transform), ("_laserBeamLevelController", cave.GetComponentInChildren<LaserBeamLevelController>()));
            });
            _s.PlacePortal();
            var next = 0;
            // Counts calls to OnLoadNextPhase, which must happen exactly once.
            rocks.OnLoadNextPhase = () => next++;
            for (var i = 0; i < 3; i++) rocks.ActivateRock(i);
            EngineHost.RunSeconds(2);

            rocks.SendMessage("OnTriggerEnter", Gaze());
            // The torchlight's collider leaves the trigger while the gaze stays. The 4.5 s that
            // follow must still end in one next-phase call.
            rocks.SendMessage("OnTriggerExit", _s.Setup.ArPlayer.Torchlight.GetComponent<Collider>());
            EngineHost.RunSeconds(4.5f);
            Assert.Equal(1, next);
            NoExceptions();
        }

        [Fact]
        public void SolrivexsBeatParticlesWaitForAMainCameraThenGrowWithItsDistance()
        {
            // Only a reset here, with no cave load: the test needs only the particle scaler and a
            // camera.
            Scene.Reset();
            var scaler = TestWorld.Build(() => Add<DistanceParticles>(Go("Solrivex")));
            // One frame runs with no main camera, which must not throw.
            EngineHost.RunFrames(1);
            EngineHost.Build(() =>
            {
                var camera = Go("Camera", null, new Vector3(0, 0, 10));
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
            });
            EngineHost.RunFrames(1);
            // With the camera 10 units away, the start size multiplier must be 1 + 4 × 100 / 70 ≈
            // 6.714.
            Assert.Equal(1 + 4 * 100 / 70f, scaler.GetComponentInChildren<ParticleSystem>().main.startSizeMultiplier, 3);
            NoExceptions();
        }

        [Fact]
        public void TheMaskFinaleFillsTheMaskSummonsSolrivexRaisesTheRocksAndLeaves()
        {
            MaskRockController rocks = null;
            GazeTrigger maskGaze = null;
            Renderer mask = null;
            MaskFlowController flow = null;
            _s.LoadCave(cave =>
            {
                var finale = Go("Mask", cave);
                var rockGroup = Go("MaskRocks", finale);
                rocks = Add<MaskRockController>(rockGroup, ("_magicRocks", CaveScene.Rocks<MaskRockController.MagicRock>(rockGroup, out _rocks)),
                    ("_onMagicRockRaised", Ev<GameEventInt>("RockRaised")),
                    ("_laserWaypoint", CaveScene.Waypoints(rockGroup, new Vector3(0, 3, 6), new Vector3(0, 10, 6))));
                _trail = CaveScene.Solrivex(finale);
                maskGaze = GazeTarget(finale);
                mask = Add<MeshRenderer>(Go("UngaBunga", finale, new Vector3(0, 2, 6)));
                flow = Add<MaskFlowController>(finale, ("_rockController", rocks), ("_onCaveFigureSpawned", CaveScene.FigureSpawned),
                    ("_requestTransitionToUniverse1", Ev("RequestU1")), ("_raiseMaskGazeComplete", Ev("MaskGazeComplete")),
                    ("_toBeamParticlePrefab", BeamParticle()), ("_toBeamParticleTarget", mask.transform), ("_explodeParticlePrefab", Particles("Explode")),
                    ("_beamWaypoint", CaveScene.Waypoints(finale, new Vector3(0, 0, 4), new Vector3(0, 6, 4))), ("_solrivexTrailController", _trail),
                    ("_solrivexTransform", Main), ("_maskRenderer", mask), ("_maskGazeTrigger", maskGaze), ("_maskGazePhaseSpeed", 0.5f));
            });
            _s.PlacePortal();
            EngineHost.RunSeconds(0.5f);
            // Half a second after placement, the flow's _light is at intensity 1.
            Assert.Equal(1f, EngineHost.Get<Light>(flow, "_light").intensity);
            var raised = Heard(Ev<GameEventInt>("RockRaised"));
            var requests = Count(Ev("RequestU1"));
            var completions = Count(Ev("MaskGazeComplete"));
            // All eight figures spawn in the same frame, with no time between them.
            for (var i = 0; i < 8; i++) CaveScene.FigureSpawned.Raise(null, Go("Figure" + i, _s.Cave, new Vector3(i - 4, 0, 3)).transform);

            // Ten seconds later the mask is fully revealed (_MaskReveal 1). Solrivex is shown,
            // SOLRIVEX_UNLOCKED is logged once, and the mask gaze trigger waits.
            EngineHost.RunSeconds(10);
            Assert.Equal(1f, mask.sharedMaterial.GetFloat("_MaskReveal"));
            Assert.True(Main.gameObject.activeSelf);
            Assert.Single(EngineHost.LogLines, l => l.EndsWith("SOLRIVEX_UNLOCKED"));
            Assert.True(maskGaze.IsActive);

            // 2.5 s of gaze at a phase speed of 0.5 completes the mask gaze exactly once and
            // switches the trigger off.
            maskGaze.SendMessage("OnTriggerEnter", Gaze());
            EngineHost.RunSeconds(2.5f);
            Assert.Equal(1, completions());
            Assert.False(maskGaze.IsActive);
            // 11 s later rocks 1 to 3 are raised, but Universe 1 has not been requested yet; 4.5 s
            // more bring exactly one request.
            EngineHost.RunSeconds(11);
            Assert.Equal(new[] { 1, 2, 3 }, raised);
            Assert.Equal(0, requests());
            EngineHost.RunSeconds(4.5f);
            Assert.Equal(1, requests());
            // 3.5 s after the request every rock is hidden and Solrivex is at the beam's end (0,
            // 6, 4).
            EngineHost.RunSeconds(3.5f);
            Assert.All(_rocks, r => Assert.False(r.gameObject.activeSelf));
            Near(new Vector3(0, 6, 4), Main.position);
            NoExceptions();
        }
    }
}
