/*
 * Drives the late part of the cave experience through its phases and checks it as simulated time
 * passes: Universe 1 and its wormhole, Universe 2, the return to the real world, the credits, and
 * Teleport and Reveal on a Solrivex built in the test. xUnit builds a new instance for each test,
 * so every test starts from a fresh CaveScene from the constructor. The constructor's phase
 * callback adds the Universe1 and BackToRealWorld phases. The three universe scenes are then
 * registered with the builder methods at the end and loaded additively, and those builders fill
 * _u1, _u2, _credits and _wormhole. Each test advances time in steps of Step, checks state at set
 * times and ends with NoExceptions.
 */
using System.Linq;
using Evritro.Environment;
using Evritro.GameElements.CaveFigures;
using Evritro.GamePhase;
using Evritro.VisualEffects;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;
using VelviBex.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Evritro.Peer.SceneParts;
using static Evritro.Tests.Scene;

namespace Evritro.Tests
{
    /// <summary>Jobs 33 and 34: Universe 1 with the wormhole, teleport and reveal; Universe 2, the
    /// credits and the replay menu, reached through the phases.</summary>
    public class UniverseTests
    {
        /// <summary>
        /// Step length passed to every timed run below, so a run of 3 seconds is taken as 60 steps
        /// of 0.05 seconds.
        /// </summary>
        private const float Step = 0.05f;
        private readonly CaveScene _s;
        private readonly GamePhaseManager _phases;
        /// <summary>
        /// Not readonly because Universe1, Universe2 and Credits assign these when their scenes
        /// load, after the constructor's own assignments.
        /// </summary>
        private Universe1Environment _u1;
        private Universe2Environment _u2;
        private CreditsEnvironment _credits;
        private WormholeScenario _wormhole;
        private readonly MenuScreen _creditsMenu;

        public UniverseTests()
        {
            // The phases callback runs while the cave scene is built, so both extra phases exist
            // under the main object before the phase manager is read from it.
            _s = new CaveScene(phases: main =>
            {
                var panel = Go("EndPanel");
                panel.AddComponent<CanvasGroup>();
                // The Universe1Phase and the Universe1Environment built below each get
                // Ev("ToUniverse2"). The first test counts raises on Ev("ToUniverse2") while only
                // the environment raises it, so both calls must return the same event asset.
                Add<Universe1Phase>(Go("Universe1Phase", main), ("_onTransitionToUniverse2", Ev("ToUniverse2")), ("_transitionToUniverse1", Ev("ToUniverse1")));
                // BackToRealWorldPhase starts on BackToRealWorld, which Universe2Environment
                // raises, and uses the EndPanel with its CanvasGroup as its UI panel.
                Add<BackToRealWorldPhase>(Go("BackToRealWorldPhase", main), ("_onStart", Ev("BackToRealWorld")), ("_uiPanel", panel));
            });
            _phases = EngineHost.Get<GamePhaseManager>(_s.Main, "_gamePhaseManager");
            // The credits menu belongs to the UI play state, not to the credits scene, so it is
            // read from there and checked at the end of the credits.
            _creditsMenu = EngineHost.Get<MenuScreen>(_s.Ui.PlayState, "_creditsMenu");
            // The credits menu is hidden until the credits show it.
            _creditsMenu.gameObject.SetActive(false);
            // The cave is loaded before the universe scenes because their environments move and
            // hide its objects.
            _s.LoadCave();
            EngineHost.RegisterScene("Universe1", Universe1);
            EngineHost.RegisterScene("Universe2", Universe2);
            EngineHost.RegisterScene("Credits", Credits);
            // Loaded additively so the cave, its portal and the universes share one scene graph.
            // The three frames that follow let the builders run and the new components start.
            foreach (var scene in new[] { "Universe1", "Universe2", "Credits" }) SceneManager.LoadScene(scene, LoadSceneMode.Additive);
            EngineHost.RunFrames(3);
            _s.PlacePortal();
        }

        private Camera Camera => _s.Camera;

        [Fact]
        public void TheWormholeCarriesTheCaveIntoUniverse1AndItsWarpBringsUniverse2()
        {
            // Count is taken before the transition so it only sees raises from this run. Its
            // delegate returns the raises counted so far.
            var toUniverse2 = Count(Ev("ToUniverse2"));
            _phases.TransitionTo<Universe1Phase>();
            Assert.True(_u1.gameObject.activeSelf);
            // Entering Universe 1 reparents the whole cave under the earth node and starts its
            // collapse animation.
            Assert.Same(_u1.EarthNode, _s.Cave.transform.parent);
            Assert.True(_s.Cave.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("tCollapse")));
            Assert.Equal(10000f, Camera.farClipPlane);
            EngineHost.RunSeconds(3, Step);
            Assert.Equal(1f, Camera.nearClipPlane);
            Assert.True(_u1.GetComponentInChildren<Animation>().isPlaying);

            // Wormhole timeline from this raise: at 8.1 seconds the beam is under "Light Beams",
            // at 21.3 seconds the two beams sit at plus and minus 1.5 with no width, and at 48.5
            // seconds ToUniverse2 has been raised once.
            Ev<GameEventFloat>("StartWormhole").Raise(null, 0);
            Assert.True(_wormhole.gameObject.activeSelf);
            var beam = _s.Cave.LaserBeam.transform;
            EngineHost.RunSeconds(8.1f, Step);
            Assert.Equal("Light Beams", beam.parent.name);
            Assert.Equal(0f, beam.localPosition.x, 3);
            EngineHost.RunSeconds(13.2f, Step);
            Assert.Equal(new[] { 1.5f, -1.5f }, beam.parent.Cast<Transform>().Select(b => (float)System.Math.Round(b.localPosition.x, 3)));
            Assert.Equal(new[] { 0f, 0f }, beam.parent.Cast<Transform>().Select(b => b.localScale.x));
            Assert.Same(_u1.transform, Object.FindObjectOfType<WormholeLasers>().transform.parent);
            Assert.Equal(0, toUniverse2());

            EngineHost.RunSeconds(27.2f, Step);
            Assert.Equal(1, toUniverse2());
            Assert.True(_u2.gameObject.activeSelf);
            // Universe 1 is still up when Universe 2 appears. It is gone 5 seconds later, when the
            // wormhole's completion callback has also been cleared.
            Assert.True(_u1.gameObject.activeSelf);
            EngineHost.RunSeconds(5, Step);
            Assert.False(_u1.gameObject.activeSelf);
            Assert.Null(_wormhole.OnWormholeComplete);
            NoExceptions();
        }

        [Fact]
        public void WormholeLasersStartedAgainAfterTheirLastPulseShowOnTheNextPulse()
        {
            _phases.TransitionTo<Universe1Phase>();
            _wormhole.gameObject.SetActive(true);
            EngineHost.RunFrames(1);
            var lasers = Object.FindObjectOfType<WormholeLasers>();
            // The first child of the lasers is the Group built in Universe1, which the pulses show
            // and hide.
            var group = lasers.transform.GetChild(0).gameObject;
            // Two runs check that StartSequence after the sequence has ended restarts it. On each
            // run the first pulse shows the group and six more hide it.
            for (var run = 0; run < 2; run++)
            {
                lasers.StartSequence(_s.Ar, _u1);
                lasers.AudioPulse();
                Assert.True(group.activeSelf);
                for (var pulse = 0; pulse < 6; pulse++) lasers.AudioPulse();
                Assert.False(group.activeSelf);
            }
            NoExceptions();
        }

        [Fact]
        public void TeleportMovesSolrivexThroughHisStarsAndRevealGathersHimUntilTheHideEvent()
        {
            Teleport teleport = null;
            Reveal reveal = null;
            Transform[] locations = null;
            GameObject[] meshes = null;
            Animator space = null;
            Transform solrivex = null, constellation = null;
            EngineHost.Build(() =>
            {
                solrivex = Go("Solrivex").transform;
                // Four renderers in the order Mesh, Particles, Stars, Lines. Of(n) below reads
                // their materials by this index, and the mesh field list that follows uses the
                // same order.
                meshes = new[] { "Mesh", "Particles", "Stars", "Lines" }.Select(n => Add<SkinnedMeshRenderer>(Go(n, solrivex)).gameObject).ToArray();
                constellation = Go("Constellation", solrivex).transform;
                Go("Star", constellation, Vector3.one);
                locations = new[] { Go("Left", null, Vector3.left * 5).transform, Go("Right", null, Vector3.right * 5).transform };
                // Teleport and Reveal are given the same mesh renderers and pose setter, so both
                // drive the same materials.
                var meshFields = new (string, object)[] { ("InputMesh", meshes[0]), ("InputParticleMesh", meshes[1]), ("ConstellationStars", meshes[2]),
                    ("ConstelletaionLines", meshes[3]), ("poseSetter", Add<SetPose>(solrivex, ("animPlaySpeed", 1f))) };
                teleport = Add<Teleport>(solrivex, meshFields.Concat(new (string, object)[] { ("InputTransform", solrivex), ("TeleportLocations", locations),
                    ("MeshDisappearDur", 1f), ("MeshParticleScatterDuration", 1f), ("ConstellationStarCollapseDur", 1f), ("MeshAppearDur", 1f), ("StarTrailDur", 1f) }).ToArray());
                space = Go("Space", solrivex).AddComponent<Animator>();
                reveal = Add<Reveal>(solrivex, meshFields.Concat(new (string, object)[] { ("_arSceneSetup", _s.Setup),
                    ("_solrivexAnimControl", Add<SolrivexSpaceAnimationControl>(space, ("_animator", space))),
                    ("_constellationReveal", constellation.gameObject.AddComponent<ConstellationReveal>()), ("_hideObjectsEvent", Ev<GameEventFloat>("HideObjects")),
                    ("ConstellationStarBrightnessDur", 2f), ("MeshAppearDur", 2f), ("MeshParticleFadeInDelay", 3f), ("MeshParticleGatherDelay", 2f) }).ToArray());
            });
            Material Of(int mesh) => meshes[mesh].GetComponent<Renderer>().sharedMaterial;
            // Star brightness is set to 1 before the first frame. The brightness of 1 after the
            // reveal shows only the end state, not a rise from some other value.
            Of(2).SetFloat("_Brightness", 1);
            EngineHost.RunFrames(1);
            // After Start the body mesh is fully faded out (phase 1), and the reveal must bring it
            // to 0.
            Assert.Equal(1f, Of(0).GetFloat("_FadeOutPhase"));

            reveal.RevealSolrivex();
            // 5.1 seconds is just past the reveal's longest delay plus duration (particle fade-in
            // delay 3 and gather delay 2). By then the mesh is fully shown and the space animator
            // has been told to animate.
            EngineHost.RunSeconds(5.1f, Step);
            Assert.Equal((0f, 1f), (Of(0).GetFloat("_FadeOutPhase"), Of(2).GetFloat("_Brightness")));
            Assert.True(space.GetBool(Animator.StringToHash("tAnimate")));
            EngineHost.RunSeconds(2, Step);

            // Heard collects the transforms raised on the event, and Single later requires exactly
            // one arrival.
            var targets = Heard(Ev<GameEventTransform>("Arrived"));
            EngineHost.Set(teleport, "_RaiseOnTargetDestination", Ev<GameEventTransform>("Arrived"));
            teleport.TeleportToNewLocation(Camera.transform);
            // With MeshDisappearDur 1, half a second in the fade-out phase should be near its
            // midpoint. Hence the 0.3 to 0.7 range.
            EngineHost.RunSeconds(0.5f, Step);
            Assert.InRange(Of(0).GetFloat("_FadeOutPhase"), 0.3f, 0.7f);
            // The particles scatter while the mesh fades, not after it.
            Assert.InRange(Of(1).GetFloat("_AmpPhase"), 0.3f, 0.7f);
            EngineHost.RunSeconds(2, Step);
            // The destination is one of the two locations at x = -5 or 5, and the Arrived event
            // carries that same position.
            Assert.Contains(solrivex.position, locations.Select(l => l.position));
            Assert.Equal(solrivex.position, targets.Single().position);
            Assert.Equal(0f, Of(0).GetFloat("_FadeOutPhase"));

            // Raising HideObjects fades the mesh back out, and after 3 seconds the star has
            // collapsed to the constellation's origin with zero scale.
            Ev<GameEventFloat>("HideObjects").Raise(null, 1);
            EngineHost.RunSeconds(3, Step);
            Assert.Equal(1f, Of(0).GetFloat("_FadeOutPhase"));
            Assert.Equal((Vector3.zero, Vector3.zero), (constellation.GetChild(0).localPosition, constellation.GetChild(0).localScale));
            NoExceptions();
        }

        [Fact]
        public void Universe2PullsTheSceneOntoThePlayerAndTheCreditsEndWithTheReplayMenu()
        {
            _phases.TransitionTo<Universe1Phase>();
            // DebugSkip skips the wormhole and goes straight to Universe 2, with the cave and
            // Universe 1 hidden and the skybox replacing the camera feed.
            Ev("DebugSkip").Raise(null);
            Assert.True(_u2.gameObject.activeSelf);
            Assert.False(_u1.gameObject.activeSelf || _s.Cave.gameObject.activeSelf);
            Assert.Equal(CameraClearFlags.Skybox, Camera.clearFlags);
            Assert.Same(EngineHost.Get<Material>(_u2, "_skybox"), RenderSettings.skybox);
            Assert.False(Camera.GetComponent<ARCoreBackgroundRenderer>().CameraRenderEnabled);
            Assert.Same(Camera.transform, _u2.GetComponentInChildren<AimConstraint>().GetSource(0).sourceTransform);

            var offset = EngineHost.Get<Transform>(_u2, "_offset");
            // After 44 seconds the pulled-in offset is between 0.7 and 0.8 from the camera. The
            // ending comes 42.1 seconds later, 86.1 seconds after the skip.
            EngineHost.RunSeconds(44, Step);
            Assert.InRange(Vector3.Distance(offset.position, Camera.transform.position), 0.7f, 0.8f);
            var backToRealWorld = Count(Ev("BackToRealWorld"));
            EngineHost.RunSeconds(42.1f, Step);
            Assert.Equal(1, backToRealWorld());
            Assert.False(_u2.gameObject.activeSelf);
            Assert.False(_s.Platform.gameObject.activeSelf);
            Assert.False(_s.Outer.gameObject.activeSelf);
            Assert.True(Camera.GetComponent<ARCoreBackgroundRenderer>().CameraRenderEnabled);
            Assert.True(_credits.gameObject.activeSelf);
            Assert.True(_credits.GetComponentInChildren<ParticleSystem>().isPlaying);

            var figures = EngineHost.Get<Transform>(_credits, "_offsetTransform");
            Assert.False(figures.gameObject.activeSelf);
            // The credits figures appear 8.1 seconds into the credits. The replay menu appears
            // 20.3 seconds after that, and its CanvasGroup is found even if it sits on an inactive
            // child.
            EngineHost.RunSeconds(8.1f, Step);
            Assert.True(figures.gameObject.activeSelf);
            Assert.True(figures.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("Credits")));
            Assert.False(_creditsMenu.gameObject.activeSelf);
            EngineHost.RunSeconds(20.3f, Step);
            Assert.True(_creditsMenu.gameObject.activeSelf);
            Assert.True(_creditsMenu.GetComponentInChildren<CanvasGroup>(true).interactable);
            NoExceptions();
        }

        [Fact]
        public void ADebugSkipDuringUniverse2ReturnsToTheRealWorldOnce()
        {
            _phases.TransitionTo<Universe1Phase>();
            Ev("DebugSkip").Raise(null);
            var backToRealWorld = Count(Ev("BackToRealWorld"));
            EngineHost.RunSeconds(1, Step);
            // The skip is raised on Universe 2's own debug event. 88 seconds then runs past the
            // 86.1 second timed ending, so a second raise from that ending would be counted.
            EngineHost.Get<GameEvent>(_u2, "_debugSkipClicked").Raise(null);
            Assert.Equal(1, backToRealWorld());
            EngineHost.RunSeconds(88, Step);
            Assert.Equal(1, backToRealWorld());
            NoExceptions();
        }

        [Fact]
        public void TheCreditsFiguresDanceAWhileBeforeTheLaserDrops()
        {
            _credits.Show();
            var laser = EngineHost.Get<LaserBeamLevelController>(_credits, "_laserBeam").transform;
            // 8 seconds covers the figures' delay, as in the Universe 2 test, and 5 more lets the
            // laser settle at an x scale of 0.7.
            EngineHost.RunSeconds(8 + 5, Step);
            Assert.Equal(0.7f, laser.localScale.x, 3);
            NoExceptions();
        }

        private void Universe1()
        {
            var root = Go("Universe1");
            var scenario = Go("Wormhole", root);
            // The wormhole scenario starts inactive, and the first test expects StartWormhole to
            // activate it.
            scenario.SetActive(false);
            var tunnel = Go("Tunnel", scenario);
            foreach (var layer in new[] { "Interstellar", "Stargate", "StargateHorizontal", "BackgroundCube" }) Add<MeshRenderer>(Go(layer, tunnel));
            tunnel.AddComponent<WormHole>();
            Go("Feed", scenario).AddComponent<GenerateARCameraFeed>();
            var lasers = Go("Lasers", scenario);
            // Lasers hold one Group with one Beam. The lasers test toggles that Group as the first
            // child.
            Add<MeshRenderer>(Go("Beam", Go("Group", lasers)));
            ParticleSystem Particles(string name) => Add<ParticleSystem>(Go(name, scenario));
            _wormhole = Add<WormholeScenario>(scenario, ("glowPlane", Add<SpriteRenderer>(Go("Glow", scenario)).gameObject),
                ("seeThroughObject", Add<MeshRenderer>(Go("SeeThrough", scenario)).gameObject), ("wormholeLasers", Add<WormholeLasers>(lasers)),
                ("warpParticlesA", Particles("WarpA")), ("warpParticlesB", Particles("WarpB")), ("shardParticlesC", Particles("Shards")),
                ("walkingGazelle", Add<WalkForward>(Go("Gazelle", scenario))), ("hoppingGazelleFromLeft", Add<WalkForward>(Go("Left", scenario))),
                ("hoppingGazelleFromRight", Add<WalkForward>(Go("Right", scenario))));
            var clouds = Go("Clouds", root).AddComponent<Animation>();
            // An empty clip named Clouds gives the environment something to play. The first test
            // checks that an Animation under Universe 1 is playing.
            clouds.AddClip(new AnimationClip(), "Clouds");
            _u1 = Add<Universe1Environment>(root, ("_arSceneSetup", _s.Setup), ("_wormholeScenario", _wormhole), ("_cloudsAnim", clouds),
                ("_animationSlider", Add<AnimationSlider>(Go("Leo", root))), ("_debugSkipClicked", Ev("DebugSkip")),
                ("_startWormhole", Ev<GameEventFloat>("StartWormhole")), ("_onTransitionToUniverse2", Ev("ToUniverse2")));
        }

        private void Universe2()
        {
            var root = Go("Universe2");
            var blackhole = Go("Blackhole", root);
            // An empty mesh on the black hole's filter gives its renderer a mesh without needing
            // any geometry.
            blackhole.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var dance = Go("SolrivexDance", root);
            var particles = Add<ParticleSystem>(Go("Particles", dance));
            _u2 = Add<Universe2Environment>(root, ("_arSceneSetup", _s.Setup), ("_blackholeMeshRenderer", Add<MeshRenderer>(blackhole)),
                ("_solrivexBehaviour", Add<SolrivexParticleDanceBehaviour>(dance, ("_particleSystem", particles),
                    ("_targetPositions", new[] { Go("A", dance).transform, Go("B", dance, Vector3.up).transform }))),
                ("_onBackToRealWorld", Ev("BackToRealWorld")));
        }

        private void Credits()
        {
            var root = Go("Credits");
            var shards = Add<ParticleSystem>(Go("Shards", root));
            var brush = Go("TiltBrush", root);
            Add<MeshRenderer>(brush);
            var figures = Go("Figures", root);
            var dancer = Go("Dancer", figures);
            _credits = Add<CreditsEnvironment>(root, ("_arSceneSetup", _s.Setup), ("_laserBeam", Add<LaserBeamLevelController>(Go("Beam", root))),
                ("_offsetTransform", figures.transform), ("_shards", shards), ("_tiltBrush", brush.transform),
                ("_arCameraFeed", Go("Feed", root).AddComponent<GenerateARCameraFeed>()),
                ("_caveFigures", new[] { Add<CaveFigureAnimations>(dancer, ("_anim", dancer.AddComponent<Animator>())) }),
                ("_figureRenderers", new Renderer[] { Add<SkinnedMeshRenderer>(dancer) }));
        }
    }
}
