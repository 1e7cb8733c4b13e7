using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evritro.Analytics;
using Evritro.AR;
using Evritro.AR.ARCore;
using Evritro.Audio;
using Evritro.Audio.Network;
using Evritro.CMS;
using Evritro.Environment;
using Evritro.GameElements;
using Evritro.GameElements.CaveFigures;
using Evritro.GameElements.Glyphs;
using Evritro.GameElements.Solrivex;
using Evritro.GameEvents;
using Evritro.Onboarding;
using Evritro.VisualEffects;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Evritro.Tests
{
    /// <summary>Builds objects as a scene holds them: each component gets the fields given, and every
    /// other serialized field what the editor would hold (an event asset of its own, an empty curve,
    /// list or array, or a child object carrying the engine component it names).</summary>
    internal static class Scene
    {
        private static readonly Dictionary<string, ScriptableObject> Events = new Dictionary<string, ScriptableObject>();

        public static void Reset()
        {
            TestWorld.Reset();
            Events.Clear();
            NetworkTimeManager.ServerTimeOffset = 0;
            UnityEngine.Random.InitState(7);
        }

        /// <summary>The scene's event asset of that name, shared by everything that names it.</summary>
        public static T Ev<T>(string name) where T : ScriptableObject
            => (T)(Events.TryGetValue(name, out var e) ? e : Events[name] = ScriptableObject.CreateInstance<T>());

        public static GameEvent Ev(string name) => Ev<GameEvent>(name);

        public static List<T> Heard<T>(GameEventGeneric<T> e)
        {
            var heard = new List<T>();
            e.AddAction(e, (sender, value) => heard.Add(value));
            return heard;
        }

        public static void NoExceptions() => Xunit.Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("Exception"));

        public static Func<int> Count(GameEvent e)
        {
            var count = 0;
            e.AddAction(e, sender => count++);
            return () => count;
        }

        public static GameObject Go(string name, object parent = null, Vector3 position = default)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent is GameObject g ? g.transform : ((Component)parent).transform, false);
            go.transform.localPosition = position;
            return go;
        }

        public static T Add<T>(object owner, params (string field, object value)[] fields) where T : Component => (T)Add(typeof(T), owner, fields);

        public static Component Add(Type type, object owner, params (string field, object value)[] fields)
        {
            var go = owner as GameObject ?? ((Component)owner).gameObject;
            var c = go.AddComponent(type);
            Set(c, go, fields);
            Dress(go);
            return c;
        }

        /// <summary>Gives each renderer of the object that has none the material the editor would.</summary>
        private static void Dress(GameObject go)
        {
            foreach (var r in go.GetComponents<Renderer>().Where(r => r.sharedMaterial == null))
                r.sharedMaterial = new Material(Shader.Find("Standard")) { name = go.name };
        }

        public static T So<T>(params (string field, object value)[] fields) where T : ScriptableObject
        {
            var so = ScriptableObject.CreateInstance<T>();
            Set(so, null, fields);
            return so;
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = EngineHost.CreatePrefab(name);
            foreach (var c in components) prefab.AddComponent(c);
            Dress(prefab);
            return prefab;
        }

        private static void Set(object target, GameObject owner, (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields) EngineHost.Set(target, field, value);
            for (var t = target.GetType(); t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly
                        && f.GetValue(target) == null && fields.All(x => x.field != f.Name))
                        f.SetValue(target, Default(f.FieldType, f.Name.TrimStart('_'), owner));
        }

        private static object Default(Type type, string name, GameObject owner)
        {
            if (type.Name.StartsWith("GameEvent")) return ScriptableObject.CreateInstance(type);
            if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
            if (type == typeof(string)) return "";
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (!typeof(Object).IsAssignableFrom(type))
                return type.IsClass && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
            if (owner == null || !(type.Namespace ?? "").StartsWith("UnityEngine")) return null;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
            var child = Go(name, owner);
            if (type == typeof(GameObject)) return child;
            if (type == typeof(Transform)) return child.transform;
            var c = child.AddComponent(type);
            Dress(child);
            return c;
        }
    }

    /// <summary>The main scene's AR pieces (AR manager with its ARCore root, dimensions, the two portal
    /// halves, the cave platform, the player prefab), joined through ARSceneSetup.Initialize and started
    /// as MainSceneStart does; then the cave scene, loaded additively, with its glyphs and their figure
    /// holders.</summary>
    internal sealed class CaveScene
    {
        public readonly ARSceneSetup Setup;
        public readonly GlyphSetup[] Glyphs;
        public readonly GlyphAnimationSettings GlyphSettings;
        public ARManager Ar;
        public OuterCavePortal Outer;
        public MusicManager Music;
        public CavePlatform Platform;
        public CaveEnvironment Cave;
        public readonly List<GlyphStateSwitcher> Switchers = new List<GlyphStateSwitcher>();
        public readonly List<CaveFigureHolder> Holders = new List<CaveFigureHolder>();
        public Camera Camera => Ar.GetActiveCamera();

        public static GameEventGlyphSetup GlyphUnlocked => Scene.Ev<GameEventGlyphSetup>("GlyphUnlocked");
        public static GameEventBool DimensionSwitch => Scene.Ev<GameEventBool>("DimensionSwitch");
        public static GameEventTransform FigureSpawned => Scene.Ev<GameEventTransform>("FigureSpawned");

        /// <summary>glyphs: the glyph assets (the last one a scribble's when scribble is set); music: the
        /// music object and its content, read from the Resources defaults unless a server is given.</summary>
        public CaveScene(int glyphs = 1, bool music = false, string contentUrl = null, bool scribble = false)
        {
            Scene.Reset();
            Glyphs = Enumerable.Range(0, glyphs).Select(i => Scene.So<GlyphSetup>(
                ("_raiseUnlocked", scribble && i == glyphs - 1 ? Scene.Ev<GameEventGlyphSetup>("ScribbleUnlocked") : GlyphUnlocked),
                ("_raiseGazeStart", Scene.Ev("GlyphGazeStart")), ("_raiseGazeComplete", Scene.Ev("GlyphGazeComplete")),
                ("_lyricsId", scribble && i == glyphs - 1 ? AssetBundleLyrics.LyricsId.Lyrics1 : AssetBundleLyrics.LyricsId.None))).ToArray();
            foreach (var (g, i) in Glyphs.Select((g, i) => (g, i))) g.name = "Glyph" + i;
            var sfx = Scene.Prefab("Sfx", typeof(AudioSource));
            sfx.GetComponent<AudioSource>().clip = new AudioClip { name = "sfx" };
            var particles = Scene.Prefab("Particles", typeof(ParticleSystem));
            GlyphSettings = Scene.So<GlyphAnimationSettings>(("_chargeSfxPrefab", sfx), ("_laserPewSfxPrefab", sfx), ("_caveFigureFadeSfxPrefab", sfx),
                ("_chargeParticleSystemPrefab", particles.GetComponent<ParticleSystem>()), ("_spiralParticleSystemPrefab", particles.GetComponent<ParticleSystem>()),
                ("_laserStartParticleSystemPrefab", particles.GetComponent<ParticleSystem>()), ("_laserEndParticleSystemPrefab", particles.GetComponent<ParticleSystem>()),
                ("_restoreWaitTime", 20f));
            Setup = Scene.So<ARSceneSetup>(("_onDimensionSwitch", DimensionSwitch), ("_playerPrefab", PlayerPrefab()));

            EngineHost.Build(() =>
            {
                var arRoot = EngineHost.CreatePrefab("ARCore");
                var camera = Scene.Go("Camera", arRoot, new Vector3(0, 1.5f, 0));
                Scene.Add<ARCoreBackgroundRenderer>(camera);
                Scene.Add<ARCoreHandler>(arRoot, ("_firstPersonCamera", Scene.Add<Camera>(camera)),
                    ("_arCoreSession", Scene.Add<ARCoreSession>(arRoot, ("SessionConfig", Scene.So<ARCoreSessionConfig>()))));
                Ar = Scene.Add<ARManager>(Scene.Go("AR"), ("_arCoreRootPrefab", arRoot.GetComponent<ARCoreHandler>()));

                var portal = Scene.Add<Portal>(Scene.Go("Portal"));
                var dimensions = Scene.Go("Dimensions");
                Scene.Add<DimensionSetup>(dimensions, ("_portalEffect", portal),
                    ("_outerCaveDimension", Scene.Add<Dimension>(Scene.Go("Real", dimensions), ("layer", 8))),
                    ("_innerCaveDimension", Scene.Add<Dimension>(Scene.Go("Cave", dimensions), ("layer", 9))));
                Outer = Scene.Add<OuterCavePortal>(Scene.Go("OuterPortal"), ("_portal", portal), ("_onDimensionSwitch", DimensionSwitch));
                portal.transform.SetParent(Outer.transform);
                Scene.Go("InnerPortal").AddComponent<InnerCavePortal>();
                Platform = Scene.Add<CavePlatform>(Scene.Go("CavePlatform"), ("_arSceneSetup", Setup));
                Scene.Add<FireBaseManager>(Scene.Go("Firebase"));
                Scene.Add<TorchlightDimmers>(Scene.Go("Dimmers"));

                var content = Object.Instantiate(TestWorld.ManagerPrefab(contentUrl ?? ""));
                EngineHost.Set(content.GetComponent<AssetBundleDownloader>(), "_isEnabled", contentUrl != null);
                if (music) Music = BuildMusic();
            });
            Setup.Initialize(Ar, Object.FindObjectOfType<DimensionSetup>(), Outer, Object.FindObjectOfType<InnerCavePortal>());
            Ar.StartArSession();
            if (contentUrl == null) LoadContent();
        }

        public void LoadContent()
        {
            AssetBundleManager.Instance.LoadBundlesAsync();
            EngineHost.RunUntil(() => AssetBundleManager.Instance.GetStatus().Completed, 600);
        }

        private GameObject PlayerPrefab()
        {
            var player = EngineHost.CreatePrefab("Player");
            var torch = Scene.Go("Torch", player);
            torch.tag = "TorchBeam";
            Scene.Add<ARPlayer>(player, ("_onSwitchedDimension", DimensionSwitch),
                ("_torchlight", Scene.Add<PlayerTorch>(torch, ("_gazeCollider", torch.AddComponent<BoxCollider>()))));
            return player;
        }

        private MusicManager BuildMusic()
        {
            var go = Scene.Go("Music");
            var clips = Enum.GetValues<AudioLayer>().Select(l => new AudioLayerClip
            {
                Layer = l, Clip = new AudioClip { name = l + " clip" }, LoadFromAsset = l != AudioLayer.BeamLoop,
                UnlockGlyphLayers = l == AudioLayer.Keys ? Glyphs.Take(1).ToList() : new List<GlyphSetup>()
            }).ToArray();
            var music = Scene.Add<MusicManager>(go, ("_layerClips", clips), ("_arSceneSetup", Setup), ("_laserBeamClip", AudioLayer.BeamLoop),
                ("_loopAudioSourcePrefab", Scene.Prefab("Loop", typeof(AudioSource))),
                ("_onStartLoop", Scene.Ev<GameEventPose>("PortalPlaced")), ("_onSwitchDimension", DimensionSwitch),
                ("_onGlyphUnlocked", GlyphUnlocked), ("_onStartMusicRequest", Scene.Ev("StartMusic")), ("_musicTrackStart", Scene.Ev("TrackStart")));
            go.AddComponent<BeatNotification>();
            return music;
        }

        public AudioSource Loop(AudioLayer layer, int source) => EngineHost.Get<AudioSource[]>(Music, "_loopAudioSources")[(int)layer * 2 + source];

        /// <summary>Loads the cave scene additively (as the main scene's loader does) and runs the frames
        /// in which the cave registers, hides itself and its scene is unloaded. extra adds to the cave.</summary>
        public void LoadCave(Action<GameObject> extra = null)
        {
            EngineHost.RegisterScene("Cave", () =>
            {
                var root = Scene.Go("Cave");
                var beam = Scene.Go("Beam", root, new Vector3(0, 0, 4));
                Scene.Go("BeamCore", beam);
                Scene.Add<LaserBeamLevelController>(beam);
                var platform = Scene.Go("Platform", root);
                Scene.Add<MeshRenderer>(platform);
                var glitch = Scene.Go("Glitch", root);
                glitch.AddComponent<GenerateARCameraFeed>();
                for (var i = 0; i < Glyphs.Length; i++) AddGlyph(root, Glyphs[i], i);
                extra?.Invoke(root);
                Cave = Scene.Add<CaveEnvironment>(root, ("_arSceneSetup", Setup), ("_caveSettings", Scene.So<CaveSettings>()), ("_beamRoot", beam.transform),
                    ("_onGlyphUnlocked", GlyphUnlocked), ("_onTiltBrushUnlocked", Scene.Ev<GameEventGlyphSetup>("ScribbleUnlocked")),
                    ("_onMagicRockRaised", Scene.Ev<GameEventInt>("RockRaised")), ("_onTransitionToUniverse1", Scene.Ev("ToUniverse1")),
                    ("_cavePlatform", platform), ("_scribbleActivators", root.GetComponentsInChildren<ScribbleActivator>(true)),
                    ("_cameraGlitchTransition", Scene.Add<CameraGlitchTransition>(glitch, ("duration", 2f), ("cooldownFraction", 0.25f))));
            });
            SceneManager.LoadScene("Cave", LoadSceneMode.Additive);
            EngineHost.RunFrames(3);
        }

        private void AddGlyph(GameObject cave, GlyphSetup glyph, int i)
        {
            var x = 2f * i - Glyphs.Length + 1;
            var go = Scene.Go(glyph.name, cave, new Vector3(x, 1.5f, 3));
            go.AddComponent<BoxCollider>().isTrigger = true;
            if (glyph.AssetBundleLyricsId == AssetBundleLyrics.LyricsId.None) go.AddComponent<GlyphTorchlightDetector>();
            else
            {
                var zone = Scene.Go("Zone", go);
                zone.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 10) };
                zone.AddComponent<BoxCollider>();
                Scene.Add<ScribbleDetector>(go, ("_boundRenderer", Scene.Add<MeshRenderer>(zone)), ("_arSceneSetup", Setup),
                    ("_startExperienceEvent", Scene.Ev<GameEventPose>("PortalPlaced")));
            }
            Switchers.Add(Scene.Add<GlyphStateSwitcher>(go, ("_glyphSetup", glyph), ("_animationSettings", GlyphSettings),
                ("_renderers", new[] { Scene.Add<MeshRenderer>(Scene.Go("Painting", go)) })));

            var holder = Scene.Go("Holder" + i, cave, new Vector3(x, 0, 2));
            var figure = EngineHost.CreatePrefab("Figure" + i);
            var animator = figure.AddComponent<Animator>();
            var agent = figure.AddComponent<UnityEngine.AI.NavMeshAgent>();
            Scene.Add<CaveFigure>(figure, ("_glyphAnimationSettings", GlyphSettings), ("_animator", animator),
                ("_particleController", Scene.Add<CaveFigureParticleController>(figure)),
                ("_navigation", Scene.Add<CaveFigureAgentWandering>(figure, ("_agent", agent), ("_animator", animator))),
                ("_audioEffects", Scene.Add<CaveFigureAudioEffects>(figure)));
            Holders.Add(Scene.Add<CaveFigureHolder>(holder, ("_onUnlock", GlyphUnlocked), ("_caveFigureSpawned", FigureSpawned),
                ("_optionalCaveFigureSpawnedOverride", null), ("_glyph", glyph), ("_caveFigurePrefab", figure),
                ("_glyphAnimationSettings", GlyphSettings), ("_doDance", CaveFigureHolder.Dance.B),
                ("_laserTarget", Scene.Go("Target", holder, new Vector3(0, 0, 1)).transform)));
        }

        /// <summary>What the placement phase does for the cave: the player spawned, the cave shown and
        /// the chosen pose raised.</summary>
        public void PlacePortal(Pose pose = default)
        {
            Setup.SpawnPlayer();
            Cave.OnPortalWasPlaced();
            Scene.Ev<GameEventPose>("PortalPlaced").Raise(null, pose);
            EngineHost.RunFrames(2);
        }

        /// <summary>A Solrivex figure with its delayed copies, as the cave finales hold it.</summary>
        public static SolrivexTrailController Solrivex(GameObject parent)
        {
            var trail = Scene.Prefab("SolrivexTrail", typeof(Animator));
            Scene.Add<MeshRenderer>(Scene.Go("Body", trail));
            var root = Scene.Go("Solrivex", parent);
            var main = Scene.Go("Main", root, new Vector3(0, 1, 6));
            Scene.Go("Rig", main).AddComponent<Animator>();
            return Scene.Add<SolrivexTrailController>(root, ("_solrivexMain", main), ("_solrivexMainRenderer", Scene.Add<MeshRenderer>(main)),
                ("_solrivexTrailPrefab", trail));
        }

        /// <summary>A chain of waypoints through the given points; returns the first.</summary>
        public static SolrivexWaypoint Waypoints(GameObject parent, params Vector3[] points)
        {
            SolrivexWaypoint next = null;
            foreach (var p in points.Reverse())
                next = Scene.Add<SolrivexWaypoint>(Scene.Go("Waypoint", parent, p), ("_nextWaypoint", next));
            return next;
        }

        /// <summary>Three rocks on the cave floor, as a rock controller's entries.</summary>
        public static T[] Rocks<T>(GameObject parent, out Transform[] rocks) where T : new()
        {
            rocks = Enumerable.Range(0, 3).Select(i => Scene.Add<MeshRenderer>(Scene.Go("Rock" + i, parent, new Vector3(i - 1, 0, 5))).transform).ToArray();
            return rocks.Select(r => EngineHost.Set(new T(), "_rockTransform", r)).ToArray();
        }
    }
}
