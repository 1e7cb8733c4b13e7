/*
 * Builds the main scene and the additively loaded cave scene the way the editor would, with
 * SceneParts.Wire filling serialized fields. Scene holds the shared state. Reset clears TestWorld
 * and the event assets, zeroes the network time offset and seeds Unity's random generator. Ev
 * hands out one event asset per name, so every component wired with the same name talks over the
 * same asset. CaveScene calls Reset in its constructor, builds the glyph assets, animation
 * settings and ARSceneSetup, and then builds the main scene inside EngineHost.Build. Tests then
 * call LoadCave before PlacePortal, because PlacePortal uses the Cave that LoadCave sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritro.Analytics;
using Evritro.AR;
using Evritro.Audio;
using Evritro.Audio.Network;
using Evritro.CMS;
using Evritro.Environment;
using Evritro.GameElements;
using Evritro.GameElements.CaveFigures;
using Evritro.GameElements.Glyphs;
using Evritro.GameElements.Solrivex;
using Evritro.GameEvents;
using Evritro.GamePhase;
using Evritro.Onboarding;
using Evritro.Peer;
using Evritro.UI;
using Evritro.VisualEffects;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using static Evritro.Peer.SceneParts;
using static Evritro.Tests.Scene;

namespace Evritro.Tests
{
    /// <summary>Builds objects as a scene holds them: each component gets the fields given, and every
    /// other serialized field what the editor would hold (SceneParts.Wire).</summary>
    internal static class Scene
    {
        /// <summary>
        /// Holds the event assets by name. Reset clears it so no asset or listener from an earlier
        /// test carries into the next.
        /// </summary>
        private static readonly EventAssets Events = new EventAssets();

        public static void Reset()
        {
            TestWorld.Reset();
            Events.Clear();
            // Zeroed so no offset left by an earlier test carries over.
            NetworkTimeManager.ServerTimeOffset = 0;
            // A fixed seed makes random choices repeat from run to run, so timed assertions see
            // the same outcomes.
            UnityEngine.Random.InitState(7);
        }

        /// <summary>The scene's event asset of that name, shared by everything that names it.</summary>
        public static T Ev<T>(string name) where T : ScriptableObject => Events.Get<T>(name);

        public static GameEvent Ev(string name) => Ev<GameEvent>(name);

        /// <summary>
        /// The listener is added with the event itself as owner, and the list grows with every
        /// raise. Tests therefore compare the whole sequence; two unlocks of the same glyph give
        /// two entries.
        /// </summary>
        public static List<T> Heard<T>(GameEventGeneric<T> e)
        {
            var heard = new List<T>();
            e.AddAction(e, (sender, value) => heard.Add(value));
            return heard;
        }

        /// <summary>
        /// Scans every log line EngineHost collected for one starting with "Exception". Tests call
        /// it last so errors from the whole run are seen.
        /// </summary>
        public static void NoExceptions() => Xunit.Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("Exception"));

        /// <summary>
        /// Returns a reader instead of a number, so the count can be read after later frames have
        /// raised the event.
        /// </summary>
        public static Func<int> Count(GameEvent e)
        {
            var count = 0;
            e.AddAction(e, sender => count++);
            return () => count;
        }

        /// <summary>
        /// owner may be a GameObject or any Component; for a component, the new component goes on
        /// that component's GameObject. The given pairs are handed to Wire along with the new
        /// component.
        /// </summary>
        public static T Add<T>(object owner, params (string field, object value)[] fields) where T : Component
            => Wire((owner as GameObject ?? ((Component)owner).gameObject).AddComponent<T>(), null, fields);

        public static T So<T>(params (string field, object value)[] fields) where T : ScriptableObject => Wire(ScriptableObject.CreateInstance<T>(), null, fields);

        /// <summary>
        /// ParticleSystem is prepended so the prefab always has one, and GetComponent returns it.
        /// </summary>
        public static ParticleSystem Particles(string name, params Type[] components) => Prefab(name, components.Prepend(typeof(ParticleSystem)).ToArray()).GetComponent<ParticleSystem>();

        public static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = EngineHost.CreatePrefab(name);
            // Components added this way get only the editor defaults from Wire, with no overrides.
            foreach (var c in components) Wire(prefab.AddComponent(c), null);
            return prefab;
        }
    }

    /// <summary>The main scene's AR pieces and screens, started by its MainSceneStart with the intro and
    /// the given phases; the cave scene, loaded additively, with its glyphs and figure holders.</summary>
    internal sealed class CaveScene
    {
        public readonly ARSceneSetup Setup;
        public readonly GlyphSetup[] Glyphs;
        public readonly GlyphAnimationSettings GlyphSettings;
        public ARManager Ar;
        public MainSceneStart Main;
        public UIStateMachine Ui;
        public OuterCavePortal Outer;
        public MusicManager Music;
        public CavePlatform Platform;
        public CaveEnvironment Cave;
        /// <summary>
        /// AddGlyph fills Switchers and Holders in glyph order, so index i matches Glyphs[i].
        /// </summary>
        public readonly List<GlyphStateSwitcher> Switchers = new List<GlyphStateSwitcher>();
        public readonly List<CaveFigureHolder> Holders = new List<CaveFigureHolder>();
        /// <summary>
        /// Read from ARManager on each access instead of being cached.
        /// </summary>
        public Camera Camera => Ar.GetActiveCamera();

        /// <summary>
        /// Each of these properties looks the asset up by name on every read, so it returns the
        /// same asset as any component wired with that name since the last Reset.
        /// </summary>
        public static GameEventGlyphSetup GlyphUnlocked => Ev<GameEventGlyphSetup>("GlyphUnlocked");
        public static GameEventBool DimensionSwitch => Ev<GameEventBool>("DimensionSwitch");
        public static GameEventTransform FigureSpawned => Ev<GameEventTransform>("FigureSpawned");

        /// <summary>The last glyph is a scribble's if scribble is set; content comes from the Resources
        /// defaults unless a server is given; phases adds phases under the main scene's start.</summary>
        public CaveScene(int glyphs = 1, bool music = false, string contentUrl = null, bool scribble = false, Action<GameObject> phases = null)
        {
            // Reset runs first so the event assets fetched below are fresh ones, and these are the
            // assets the scene uses.
            Reset();
            // Only the last glyph can be the scribble. With glyphs 2 and scribble true, Glyph1
            // raises ScribbleUnlocked and carries Lyrics1, while Glyph0 raises GlyphUnlocked and
            // has no lyrics.
            Glyphs = Enumerable.Range(0, glyphs).Select(i => So<GlyphSetup>(
                ("_raiseUnlocked", scribble && i == glyphs - 1 ? Ev<GameEventGlyphSetup>("ScribbleUnlocked") : GlyphUnlocked),
                ("_raiseGazeStart", Ev("GlyphGazeStart")), ("_raiseGazeComplete", Ev("GlyphGazeComplete")),
                ("_lyricsId", scribble && i == glyphs - 1 ? AssetBundleLyrics.LyricsId.Lyrics1 : AssetBundleLyrics.LyricsId.None))).ToArray();
            // AddGlyph names each glyph's object after its asset, so these names reach the scene.
            for (var i = 0; i < glyphs; i++) Glyphs[i].name = "Glyph" + i;
            var sfx = Prefab("Sfx", typeof(AudioSource));
            sfx.GetComponent<AudioSource>().clip = new AudioClip { name = "sfx" };
            var ps = Particles("Particles");
            // One sound prefab and one particle prefab fill every effect slot. The 20 second
            // restore wait is what the re-unlock test in CaveTests waits out.
            GlyphSettings = So<GlyphAnimationSettings>(("_chargeSfxPrefab", sfx), ("_laserPewSfxPrefab", sfx), ("_caveFigureFadeSfxPrefab", sfx),
                ("_chargeParticleSystemPrefab", ps), ("_spiralParticleSystemPrefab", ps), ("_laserStartParticleSystemPrefab", ps),
                ("_laserEndParticleSystemPrefab", ps), ("_restoreWaitTime", 20f));
            Setup = So<ARSceneSetup>(("_onDimensionSwitch", DimensionSwitch), ("_playerPrefab", PlayerPrefab()));

            EngineHost.Build(() =>
            {
                Ar = Add<ARManager>(Go("AR"), ("_arCoreRootPrefab", SceneParts.ArCorePrefab(0f, 1.5f)));

                // Portals returns the outer and inner portals through out parameters, and
                // MainSceneStart is wired to both.
                var dimensions = SceneParts.Portals(DimensionSwitch, out Outer, out var inner);
                Main = Add<MainSceneStart>(Go("MainSceneStart"), ("_arSceneSetup", Setup), ("_arManager", Ar), ("_dimensionSetup", dimensions),
                    ("_outerCavePortal", Outer), ("_innerCavePortal", inner));
                Add<IntroPhase>(Go("IntroPhase", Main));
                // Extra phases are added under MainSceneStart after IntroPhase.
                phases?.Invoke(Main.gameObject);
                Ui = SceneParts.Screens(Setup);
                Platform = Add<CavePlatform>(Go("CavePlatform"), ("_arSceneSetup", Setup));
                Add<FireBaseManager>(Go("Firebase"));
                Add<TorchlightDimmers>(Go("Dimmers"));

                // With no URL, the prefab gets an empty URL and its downloader is disabled, so
                // content comes from the Resources defaults.
                var content = Object.Instantiate(SceneParts.ManagerPrefab(contentUrl ?? ""));
                EngineHost.Set(content.GetComponent<AssetBundleDownloader>(), "_isEnabled", contentUrl != null);
                if (music) Music = BuildMusic();
            });
            // Without a server, content is loaded at once. With a server, the test calls
            // LoadContent itself when it chooses.
            if (contentUrl == null) LoadContent();
        }

        public void LoadContent()
        {
            AssetBundleManager.Instance.LoadBundlesAsync();
            // Waits for the same Completed status that BootTests uses to decide that boot has
            // ended.
            EngineHost.RunUntil(() => AssetBundleManager.Instance.GetStatus().Completed, 600);
        }

        /// <summary>
        /// The torch object is tagged TorchBeam and carries the BoxCollider that tests pass to the
        /// glyph switchers' OnTriggerEnter.
        /// </summary>
        private GameObject PlayerPrefab()
        {
            var player = EngineHost.CreatePrefab("Player");
            var torch = Go("Torch", player);
            torch.tag = "TorchBeam";
            Add<ARPlayer>(player, ("_onSwitchedDimension", DimensionSwitch),
                ("_torchlight", Add<PlayerTorch>(torch, ("_gazeCollider", torch.AddComponent<BoxCollider>()))));
            return player;
        }

        private MusicManager BuildMusic()
        {
            var go = Go("Music");
            // Builds one clip per AudioLayer value. BeamLoop is the only layer not loaded from the
            // asset, and Keys is the only layer tied to a glyph unlock, the first glyph's.
            var clips = Enum.GetValues<AudioLayer>().Select(l => new AudioLayerClip
            {
                Layer = l, Clip = new AudioClip { name = l + " clip" }, LoadFromAsset = l != AudioLayer.BeamLoop,
                UnlockGlyphLayers = l == AudioLayer.Keys ? Glyphs.Take(1).ToList() : new List<GlyphSetup>()
            }).ToArray();
            var music = Add<MusicManager>(go, ("_layerClips", clips), ("_arSceneSetup", Setup), ("_laserBeamClip", AudioLayer.BeamLoop),
                ("_loopAudioSourcePrefab", Prefab("Loop", typeof(AudioSource))),
                ("_onStartLoop", Ev<GameEventPose>("PortalPlaced")), ("_onSwitchDimension", DimensionSwitch),
                ("_onGlyphUnlocked", GlyphUnlocked), ("_onStartMusicRequest", Ev("StartMusic")), ("_musicTrackStart", Ev("TrackStart")));
            go.AddComponent<BeatNotification>();
            return music;
        }

        /// <summary>
        /// Loop sources are stored two per layer. For example, layer value 3 with source 1 reads
        /// index 3 * 2 + 1 = 7.
        /// </summary>
        public AudioSource Loop(AudioLayer layer, int source) => EngineHost.Get<AudioSource[]>(Music, "_loopAudioSources")[(int)layer * 2 + source];

        /// <summary>Loads the cave scene additively and runs the frames in which the cave registers, hides
        /// itself and its scene is unloaded; extra adds to the cave.</summary>
        public void LoadCave(Action<GameObject> extra = null)
        {
            // The registered callback builds the cave when LoadScene runs. The cave is wired to
            // this scene's Setup and Glyphs, so it must be loaded after the constructor has built
            // them.
            EngineHost.RegisterScene("Cave", () =>
            {
                var root = Go("Cave");
                var beam = Go("Beam", root, new Vector3(0, 0, 4));
                Go("BeamCore", beam);
                Add<LaserBeamLevelController>(beam);
                var platform = Go("Platform", root);
                Add<MeshRenderer>(platform);
                var glitch = Go("Glitch", root);
                glitch.AddComponent<GenerateARCameraFeed>();
                for (var i = 0; i < Glyphs.Length; i++) AddGlyph(root, Glyphs[i], i);
                // extra runs before CaveEnvironment is added, so any ScribbleActivator it creates
                // is found by the GetComponentsInChildren call below.
                extra?.Invoke(root);
                Cave = Add<CaveEnvironment>(root, ("_arSceneSetup", Setup), ("_caveSettings", So<CaveSettings>()), ("_beamRoot", beam.transform),
                    ("_onGlyphUnlocked", GlyphUnlocked), ("_onTiltBrushUnlocked", Ev<GameEventGlyphSetup>("ScribbleUnlocked")),
                    ("_onMagicRockRaised", Ev<GameEventInt>("RockRaised")), ("_onTransitionToUniverse1", Ev("ToUniverse1")),
                    ("_cavePlatform", platform), ("_scribbleActivators", root.GetComponentsInChildren<ScribbleActivator>(true)),
                    ("_cameraGlitchTransition", Add<CameraGlitchTransition>(glitch, ("duration", 2f), ("cooldownFraction", 0.25f))));
            });
            SceneManager.LoadScene("Cave", LoadSceneMode.Additive);
            // Three frames let the cave register with the setup and hide itself, which CaveTests
            // checks straight after.
            EngineHost.RunFrames(3);
        }

        private void AddGlyph(GameObject cave, GlyphSetup glyph, int i)
        {
            // Glyphs are spaced two units apart and centred on x = 0. With three glyphs, x is -2,
            // 0 and 2; with two, -1 and 1.
            var x = 2f * i - Glyphs.Length + 1;
            var go = Go(glyph.name, cave, new Vector3(x, 1.5f, 3));
            go.AddComponent<BoxCollider>().isTrigger = true;
            // A glyph without lyrics is detected by torchlight. A scribble's glyph instead gets a
            // ScribbleDetector bounded by a zone mesh ten units on a side.
            if (glyph.AssetBundleLyricsId == AssetBundleLyrics.LyricsId.None) go.AddComponent<GlyphTorchlightDetector>();
            else
            {
                var zone = Go("Zone", go);
                zone.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 10) };
                zone.AddComponent<BoxCollider>();
                Add<ScribbleDetector>(go, ("_boundRenderer", Add<MeshRenderer>(zone)), ("_arSceneSetup", Setup),
                    ("_startExperienceEvent", Ev<GameEventPose>("PortalPlaced")));
            }
            Switchers.Add(Add<GlyphStateSwitcher>(go, ("_glyphSetup", glyph), ("_animationSettings", GlyphSettings),
                ("_renderers", new[] { Add<MeshRenderer>(Go("Painting", go)) })));

            // The holder stands at the glyph's x, one unit nearer than the glyph, and its laser
            // target sits one further unit along the holder's local z.
            var holder = Go("Holder" + i, cave, new Vector3(x, 0, 2));
            // Each holder gets its own figure prefab, named Figure followed by its index.
            // CaveTests checks this name on the spawned figure.
            var figure = EngineHost.CreatePrefab("Figure" + i);
            var animator = figure.AddComponent<Animator>();
            var agent = figure.AddComponent<UnityEngine.AI.NavMeshAgent>();
            Add<CaveFigure>(figure, ("_glyphAnimationSettings", GlyphSettings), ("_animator", animator),
                ("_particleController", Add<CaveFigureParticleController>(figure)),
                ("_navigation", Add<CaveFigureAgentWandering>(figure, ("_agent", agent), ("_animator", animator))),
                ("_audioEffects", Add<CaveFigureAudioEffects>(figure)));
            Holders.Add(Add<CaveFigureHolder>(holder, ("_onUnlock", GlyphUnlocked), ("_caveFigureSpawned", FigureSpawned),
                ("_optionalCaveFigureSpawnedOverride", null), ("_glyph", glyph), ("_caveFigurePrefab", figure),
                ("_glyphAnimationSettings", GlyphSettings), ("_doDance", CaveFigureHolder.Dance.B),
                ("_laserTarget", Go("Target", holder, new Vector3(0, 0, 1)).transform)));
        }

        /// <summary>What the placement phase does: the player spawned, the cave shown, the pose raised.</summary>
        public void PlacePortal(Pose pose = default)
        {
            // The player is spawned before the cave is shown and the pose raised. Two frames then
            // let listeners react.
            Setup.SpawnPlayer();
            Cave.OnPortalWasPlaced();
            Ev<GameEventPose>("PortalPlaced").Raise(null, pose);
            EngineHost.RunFrames(2);
        }

        /// <summary>Solrivex with his delayed copies, as the cave finales hold him.</summary>
        public static SolrivexTrailController Solrivex(GameObject parent)
        {
            var trail = Prefab("SolrivexTrail", typeof(Animator));
            Add<MeshRenderer>(Go("Body", trail));
            var root = Go("Solrivex", parent);
            var main = Go("Main", root, new Vector3(0, 1, 6));
            Go("Rig", main).AddComponent<Animator>();
            return Add<SolrivexTrailController>(root, ("_solrivexMain", main), ("_solrivexMainRenderer", Add<MeshRenderer>(main)),
                ("_solrivexTrailPrefab", trail));
        }

        /// <summary>A chain of waypoints through the given points; returns the first.</summary>
        public static SolrivexWaypoint Waypoints(GameObject parent, params Vector3[] points)
        {
            // Built back to front so each waypoint can point at one already made. For points A, B,
            // C it creates C with no next, then B pointing to C, then A pointing to B, and returns
            // A. With no points it returns null.
            SolrivexWaypoint next = null;
            foreach (var p in points.Reverse())
                next = Add<SolrivexWaypoint>(Go("Waypoint", parent, p), ("_nextWaypoint", next));
            return next;
        }

        /// <summary>Three rocks on the cave floor, as a rock controller's entries.</summary>
        public static T[] Rocks<T>(GameObject parent, out Transform[] rocks) where T : new()
        {
            // The rocks sit on the floor at x -1, 0 and 1, five units ahead.
            rocks = Enumerable.Range(0, 3).Select(i => Add<MeshRenderer>(Go("Rock" + i, parent, new Vector3(i - 1, 0, 5))).transform).ToArray();
            // Each entry is a new T whose _rockTransform is one rock, in the same order as the
            // rocks array.
            return rocks.Select(r => EngineHost.Set(new T(), "_rockTransform", r)).ToArray();
        }
    }
}
