using System.Linq;
using System.Reflection;
using Evritro.Environment;
using Evritro.GameElements.CaveFigures;
using Evritro.GamePhase;
using Evritro.UI;
using Evritro.VisualEffects;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;
using VelviBex.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Evritro.Tests
{
    /// <summary>Jobs 33 and 34: Universe 1 with the wormhole, teleport and reveal; Universe 2, the
    /// credits and the replay menu, reached through the phases.</summary>
    public class UniverseTests
    {
        private const float Step = 0.05f;
        private readonly CaveScene _s = new CaveScene();
        private readonly GamePhaseManager _phases;
        private Universe1Environment _u1;
        private Universe2Environment _u2;
        private CreditsEnvironment _credits;
        private WormholeScenario _wormhole;
        private MenuScreen _creditsMenu;

        public UniverseTests()
        {
            _s.LoadCave();
            EngineHost.RegisterScene("Universe1", Universe1);
            EngineHost.RegisterScene("Universe2", Universe2);
            EngineHost.RegisterScene("Credits", Credits);
            foreach (var scene in new[] { "Universe1", "Universe2", "Credits" }) SceneManager.LoadScene(scene, LoadSceneMode.Additive);
            IGamePhase[] phases = null;
            EngineHost.Build(() =>
            {
                Screens();
                var panel = Scene.Go("EndPanel");
                panel.AddComponent<CanvasGroup>();
                phases = new IGamePhase[]
                {
                    Scene.Add<Universe1Phase>(Scene.Go("Universe1Phase"), ("_onTransitionToUniverse2", Scene.Ev("ToUniverse2")), ("_transitionToUniverse1", Scene.Ev("ToUniverse1"))),
                    Scene.Add<BackToRealWorldPhase>(Scene.Go("BackToRealWorldPhase"), ("_onStart", Scene.Ev("BackToRealWorld")), ("_uiPanel", panel))
                };
            });
            EngineHost.RunFrames(3);
            _phases = new GamePhaseManager(phases, _s.Setup);
            _s.PlacePortal();
        }

        private Camera Camera => _s.Camera;

        [Fact]
        public void TheWormholeCarriesTheCaveIntoUniverse1AndItsWarpBringsUniverse2()
        {
            var toUniverse2 = Scene.Count(Scene.Ev("ToUniverse2"));
            _phases.TransitionTo<Universe1Phase>();
            Assert.True(_u1.gameObject.activeSelf);
            Assert.Same(_u1.EarthNode, _s.Cave.transform.parent);
            Assert.True(_s.Cave.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("tCollapse")));
            Assert.Equal(10000f, Camera.farClipPlane);
            EngineHost.RunSeconds(3, Step);
            Assert.Equal(1f, Camera.nearClipPlane);
            Assert.True(_u1.GetComponentInChildren<Animation>().isPlaying);

            Scene.Ev<GameEventFloat>("StartWormhole").Raise(null, 0);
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
            Assert.True(_u1.gameObject.activeSelf);
            EngineHost.RunSeconds(5, Step);
            Assert.False(_u1.gameObject.activeSelf);
            Assert.Null(_wormhole.OnWormholeComplete);
            Scene.NoExceptions();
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
                solrivex = Scene.Go("Solrivex").transform;
                meshes = new[] { "Mesh", "Particles", "Stars", "Lines" }.Select(n => Scene.Add<SkinnedMeshRenderer>(Scene.Go(n, solrivex)).gameObject).ToArray();
                constellation = Scene.Go("Constellation", solrivex).transform;
                Scene.Go("Star", constellation, Vector3.one);
                locations = new[] { Scene.Go("Left", null, Vector3.left * 5).transform, Scene.Go("Right", null, Vector3.right * 5).transform };
                var meshFields = new (string, object)[] { ("InputMesh", meshes[0]), ("InputParticleMesh", meshes[1]), ("ConstellationStars", meshes[2]),
                    ("ConstelletaionLines", meshes[3]), ("poseSetter", Scene.Add<SetPose>(solrivex, ("animPlaySpeed", 1f))) };
                teleport = Scene.Add<Teleport>(solrivex, meshFields.Concat(new (string, object)[] { ("InputTransform", solrivex), ("TeleportLocations", locations),
                    ("MeshDisappearDur", 1f), ("ConstellationStarCollapseDur", 1f), ("MeshAppearDur", 1f), ("StarTrailDur", 1f) }).ToArray());
                space = Scene.Go("Space", solrivex).AddComponent<Animator>();
                reveal = Scene.Add<Reveal>(solrivex, meshFields.Concat(new (string, object)[] { ("_arSceneSetup", _s.Setup),
                    ("_solrivexAnimControl", Scene.Add<SolrivexSpaceAnimationControl>(space, ("_animator", space))),
                    ("_constellationReveal", constellation.gameObject.AddComponent<ConstellationReveal>()), ("_hideObjectsEvent", Scene.Ev<GameEventFloat>("HideObjects")),
                    ("ConstellationStarBrightnessDur", 2f), ("MeshAppearDur", 2f), ("MeshParticleFadeInDelay", 3f), ("MeshParticleGatherDelay", 2f) }).ToArray());
            });
            Material Of(int mesh) => meshes[mesh].GetComponent<Renderer>().sharedMaterial;
            Of(2).SetFloat("_Brightness", 1);
            EngineHost.RunFrames(1);
            Assert.Equal(1f, Of(0).GetFloat("_FadeOutPhase"));

            reveal.RevealSolrivex();
            EngineHost.RunSeconds(5.1f, Step);
            Assert.Equal((0f, 1f), (Of(0).GetFloat("_FadeOutPhase"), Of(2).GetFloat("_Brightness")));
            Assert.True(space.GetBool(Animator.StringToHash("tAnimate")));
            EngineHost.RunSeconds(2, Step);

            var targets = Scene.Heard(Scene.Ev<GameEventTransform>("Arrived"));
            EngineHost.Set(teleport, "_RaiseOnTargetDestination", Scene.Ev<GameEventTransform>("Arrived"));
            teleport.TeleportToNewLocation(Camera.transform);
            EngineHost.RunSeconds(0.5f, Step);
            Assert.InRange(Of(0).GetFloat("_FadeOutPhase"), 0.3f, 0.7f);
            EngineHost.RunSeconds(2, Step);
            Assert.Contains(solrivex.position, locations.Select(l => l.position));
            Assert.Equal(solrivex.position, targets.Single().position);
            Assert.Equal(0f, Of(0).GetFloat("_FadeOutPhase"));

            Scene.Ev<GameEventFloat>("HideObjects").Raise(null, 1);
            EngineHost.RunSeconds(3, Step);
            Assert.Equal(1f, Of(0).GetFloat("_FadeOutPhase"));
            Assert.Equal((Vector3.zero, Vector3.zero), (constellation.GetChild(0).localPosition, constellation.GetChild(0).localScale));
            Scene.NoExceptions();
        }

        [Fact]
        public void Universe2PullsTheSceneOntoThePlayerAndTheCreditsEndWithTheReplayMenu()
        {
            _phases.TransitionTo<Universe1Phase>();
            Scene.Ev("DebugSkip").Raise(null);
            Assert.True(_u2.gameObject.activeSelf);
            Assert.False(_u1.gameObject.activeSelf || _s.Cave.gameObject.activeSelf);
            Assert.Equal(CameraClearFlags.Skybox, Camera.clearFlags);
            Assert.Same(EngineHost.Get<Material>(_u2, "_skybox"), RenderSettings.skybox);
            Assert.False(Camera.GetComponent<ARCoreBackgroundRenderer>().CameraRenderEnabled);
            Assert.Same(Camera.transform, _u2.GetComponentInChildren<AimConstraint>().GetSource(0).sourceTransform);

            var offset = EngineHost.Get<Transform>(_u2, "_offset");
            EngineHost.RunSeconds(44, Step);
            Assert.InRange(Vector3.Distance(offset.position, Camera.transform.position), 0.7f, 0.8f);
            var backToRealWorld = Scene.Count(Scene.Ev("BackToRealWorld"));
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
            EngineHost.RunSeconds(8.1f, Step);
            Assert.True(figures.gameObject.activeSelf);
            Assert.True(figures.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("Credits")));
            Assert.False(_creditsMenu.gameObject.activeSelf);
            EngineHost.RunSeconds(10.3f, Step);
            Assert.True(_creditsMenu.gameObject.activeSelf);
            Assert.True(_creditsMenu.GetComponentInChildren<CanvasGroup>().interactable);
            Scene.NoExceptions();
        }

        private void Universe1()
        {
            var root = Scene.Go("Universe1");
            var scenario = Scene.Go("Wormhole", root);
            scenario.SetActive(false);
            var tunnel = Scene.Go("Tunnel", scenario);
            foreach (var layer in new[] { "Interstellar", "Stargate", "StargateHorizontal", "BackgroundCube" }) Scene.Add<MeshRenderer>(Scene.Go(layer, tunnel));
            tunnel.AddComponent<WormHole>();
            Scene.Go("Feed", scenario).AddComponent<GenerateARCameraFeed>();
            var lasers = Scene.Go("Lasers", scenario);
            Scene.Add<MeshRenderer>(Scene.Go("Beam", Scene.Go("Group", lasers)));
            ParticleSystem Particles(string name) => Scene.Add<ParticleSystem>(Scene.Go(name, scenario));
            _wormhole = Scene.Add<WormholeScenario>(scenario, ("glowPlane", Scene.Add<SpriteRenderer>(Scene.Go("Glow", scenario)).gameObject),
                ("seeThroughObject", Scene.Add<MeshRenderer>(Scene.Go("SeeThrough", scenario)).gameObject), ("wormholeLasers", Scene.Add<WormholeLasers>(lasers)),
                ("warpParticlesA", Particles("WarpA")), ("warpParticlesB", Particles("WarpB")), ("shardParticlesC", Particles("Shards")),
                ("walkingGazelle", Scene.Add<WalkForward>(Scene.Go("Gazelle", scenario))), ("hoppingGazelleFromLeft", Scene.Add<WalkForward>(Scene.Go("Left", scenario))),
                ("hoppingGazelleFromRight", Scene.Add<WalkForward>(Scene.Go("Right", scenario))));
            var clouds = Scene.Go("Clouds", root).AddComponent<Animation>();
            clouds.AddClip(new AnimationClip(), "Clouds");
            _u1 = Scene.Add<Universe1Environment>(root, ("_arSceneSetup", _s.Setup), ("_wormholeScenario", _wormhole), ("_cloudsAnim", clouds),
                ("_animationSlider", Scene.Add<AnimationSlider>(Scene.Go("Leo", root))), ("_debugSkipClicked", Scene.Ev("DebugSkip")),
                ("_startWormhole", Scene.Ev<GameEventFloat>("StartWormhole")), ("_onTransitionToUniverse2", Scene.Ev("ToUniverse2")));
        }

        private void Universe2()
        {
            var root = Scene.Go("Universe2");
            var blackhole = Scene.Go("Blackhole", root);
            blackhole.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var dance = Scene.Go("SolrivexDance", root);
            var particles = Scene.Add<ParticleSystem>(Scene.Go("Particles", dance));
            _u2 = Scene.Add<Universe2Environment>(root, ("_arSceneSetup", _s.Setup), ("_blackholeMeshRenderer", Scene.Add<MeshRenderer>(blackhole)),
                ("_solrivexBehaviour", Scene.Add<SolrivexParticleDanceBehaviour>(dance, ("_particleSystem", particles),
                    ("_targetPositions", new[] { Scene.Go("A", dance).transform, Scene.Go("B", dance, Vector3.up).transform }))),
                ("_onBackToRealWorld", Scene.Ev("BackToRealWorld")));
        }

        private void Credits()
        {
            var root = Scene.Go("Credits");
            var shards = Scene.Add<ParticleSystem>(Scene.Go("Shards", root));
            var brush = Scene.Go("TiltBrush", root);
            Scene.Add<MeshRenderer>(brush);
            var figures = Scene.Go("Figures", root);
            var dancer = Scene.Go("Dancer", figures);
            _credits = Scene.Add<CreditsEnvironment>(root, ("_arSceneSetup", _s.Setup), ("_laserBeam", Scene.Add<LaserBeamLevelController>(Scene.Go("Beam", root))),
                ("_offsetTransform", figures.transform), ("_replayMenuDelay", 10f), ("_shards", shards), ("_tiltBrush", brush.transform),
                ("_arCameraFeed", Scene.Go("Feed", root).AddComponent<GenerateARCameraFeed>()),
                ("_caveFigures", new[] { Scene.Add<CaveFigureAnimations>(dancer, ("_anim", dancer.AddComponent<Animator>())) }),
                ("_figureRenderers", new Renderer[] { Scene.Add<SkinnedMeshRenderer>(dancer) }));
        }

        /// <summary>The screens as the main scene holds them: one object per state, the credits menu
        /// on the play state.</summary>
        private void Screens()
        {
            var ui = Scene.Go("UI");
            var fields = typeof(UIStateMachine).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => typeof(UIState).IsAssignableFrom(f.FieldType)).ToArray();
            var panel = Scene.Add<HidableElement>(Scene.Go("Panel", ui));
            _creditsMenu = Scene.Add<MenuScreen>(Scene.Go("CreditsMenu", ui));
            _creditsMenu.gameObject.SetActive(false);
            var extras = new (string field, object value)[] { ("_creditsMenu", _creditsMenu), ("_serverAccessPanel", panel), ("_lookAtCubePanel", panel), ("_holdStillPanel", panel), ("_maxGames", 0) };
            var states = fields.Select(f => (f.Name, (object)Scene.Add(f.FieldType, Scene.Go(f.FieldType.Name, ui),
                extras.Where(e => f.FieldType.GetField(e.field, BindingFlags.Instance | BindingFlags.NonPublic) != null).ToArray())));
            Scene.Add<UIStateMachine>(ui, states.Append(("_sharingPrefab", Scene.Prefab("Sharing", typeof(Sharing.Sharing)))).ToArray());
        }
    }
}
