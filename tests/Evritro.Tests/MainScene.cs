/*
 * Builds, in code, a main scene and four environment scenes that a scene loader loads by name,
 * plus the content manager that stays across loads. The constructor makes the prefabs and
 * ScriptableObject assets once, registers one builder per scene name and creates the loader. Load
 * runs that loader, and each builder then fills the public fields with the objects it creates.
 * Components get their settings as pairs of field name and value, passed to Wire or to
 * EngineHost.Set. Event assets come from Ev by name, so the same name links a raiser to its
 * listeners.
 */
using System;
using System.Collections.Generic;
using Evritro.AR;
using Evritro.AR.ARCore;
using Evritro.Analytics;
using Evritro.CMS;
using Evritro.Device;
using Evritro.Environment;
using Evritro.GameElements;
using Evritro.GameElements.Glyphs;
using Evritro.GameEvents;
using Evritro.GamePhase;
using Evritro.Networking;
using Evritro.Onboarding;
using Evritro.Peer;
using Evritro.UI;
using Evritro.UI.States;
using Evritro.VisualEffects;
using Temple.GameEvents;
using Temple.SceneLoader;
using Temple.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using static Evritro.Peer.SceneParts;

namespace Evritro.Tests
{
    /// <summary>The main scene (MainSceneStart with the phases as children, the AR manager, the portal
    /// pair, the dimensions, the screens) and the four environment scenes, as the boot's loader loads
    /// them, joined by the project's assets: the ARSceneSetup and the event assets (by name, Ev).</summary>
    internal sealed class MainScene : IDisposable
    {
        /// <summary>
        /// The phase list used when the constructor gets none; BuildMain adds the phases as
        /// children of MainSceneStart in array order.
        /// </summary>
        public static readonly Type[] AllPhases =
        {
            typeof(IntroPhase), typeof(ScanEnvironmentPhase), typeof(PlacePortalPhase), typeof(SyncAnchorPhase),
            typeof(OutsideCavePhase), typeof(InsideCavePhase), typeof(Universe1Phase), typeof(BackToRealWorldPhase)
        };

        /// <summary>
        /// Holds the event assets that Ev looks up by name.
        /// </summary>
        private readonly EventAssets _events = new EventAssets();
        private readonly ContentServer _content;
        private readonly SceneLoader _loader;
        /// <summary>
        /// Created once in the constructor and reused by the scene builders on every load.
        /// </summary>
        private readonly GameObject _arCorePrefab, _playerPrefab, _previewPrefab;
        private readonly GlyphAnimationSettings _glyphSettings;

        /// <summary>
        /// Passed to almost every Wire call below; the constructor wires the player prefab, the
        /// anchor cube prefab and the DimensionSwitch event into it.
        /// </summary>
        public readonly ARSceneSetup Setup = ScriptableObject.CreateInstance<ARSceneSetup>();
        /// <summary>
        /// One asset per glyph; BuildCave makes one cube for each entry, so six glyph objects per
        /// cave load.
        /// </summary>
        public readonly GlyphSetup[] Glyphs = new GlyphSetup[6];

        // The objects of the last load.
        public MainSceneStart SceneStart;
        public ARManager Ar;
        public UIStateMachine Ui;
        public Portal Portal;
        public RaiseOnClick PlacementTap;
        /// <summary>
        /// Cleared and refilled by BuildCave, so it only holds the glyphs of the most recent Cave
        /// load.
        /// </summary>
        public readonly List<GlyphStateSwitcher> GlyphObjects = new List<GlyphStateSwitcher>();

        /// <summary>
        /// Ar is only set once BuildMain has run, so this is only usable after Load.
        /// </summary>
        public Camera Camera => Ar.GetActiveCamera();

        /// <summary>With content, the boot's content manager downloads the bundles from a content server;
        /// without, it is still downloading.</summary>
        public MainScene(bool content = false, params Type[] phases)
        {
            // With params, new MainScene() passes an empty array and gets all eight phases.
            if (phases.Length == 0) phases = AllPhases;
            _arCorePrefab = SceneParts.ArCorePrefab(45f).gameObject;
            _playerPrefab = EngineHost.CreatePrefab("Player");
            // The torch is a child of the player prefab; its tag and its own BoxCollider serve as
            // the player torch's gaze collider.
            var torch = Go("Torch", _playerPrefab);
            torch.tag = "TorchBeam";
            // Wire returns the component it wires, so the torch can be wired inline and passed as
            // the player's _torchlight value.
            Wire(_playerPrefab.AddComponent<ARPlayer>(), Setup, ("_onSwitchedDimension", Ev<GameEventBool>("DimensionSwitch")),
                ("_torchlight", Wire(torch.AddComponent<PlayerTorch>(), Setup, ("_gazeCollider", torch.AddComponent<BoxCollider>()))));
            _previewPrefab = EngineHost.CreatePrefab("PortalPreview");
            Wire(_previewPrefab.AddComponent<PortalPlacementPreview>(), Setup);
            // Setup is wired with null in the slot where other calls pass Setup.
            Wire(Setup, null, ("_playerPrefab", _playerPrefab), ("_anchorCubePrefab", EngineHost.CreatePrefab("AnchorCube")),
                ("_onDimensionSwitch", Ev<GameEventBool>("DimensionSwitch")));
            var sfx = EngineHost.CreatePrefab("ChargeSfx");
            sfx.AddComponent<AudioSource>();
            _glyphSettings = Wire(ScriptableObject.CreateInstance<GlyphAnimationSettings>(), null, ("_chargeSfxPrefab", sfx),
                ("_chargeParticleSystemPrefab", EngineHost.CreatePrefab("ChargeParticles").AddComponent<ParticleSystem>()));
            // Each glyph asset raises the same GlyphUnlocked event, and its name (Glyph0 to
            // Glyph5) is reused as the name of its cube in BuildCave.
            for (int i = 0; i < Glyphs.Length; i++)
            {
                Glyphs[i] = Wire(ScriptableObject.CreateInstance<GlyphSetup>(), null, ("_raiseUnlocked", Ev<GameEventGlyphSetup>("GlyphUnlocked")));
                Glyphs[i].name = "Glyph" + i;
            }

            // The lambda captures the constructor's phase list, so every load of Main builds the
            // same phases.
            EngineHost.RegisterScene("Main", () => BuildMain(phases));
            EngineHost.RegisterScene("Cave", BuildCave);
            EngineHost.RegisterScene("Universe1", BuildUniverse1);
            EngineHost.RegisterScene("Universe2", BuildUniverse2);
            EngineHost.RegisterScene("Credits", BuildCredits);
            // The loader knows "LoadMain" and the five scene names registered above; SceneReloader
            // receives this same loader.
            _loader = TestWorld.Loader("LoadMain", "Main", "Cave", "Universe1", "Universe2", "Credits");

            // The boot's part: the content manager, kept across scene loads.
            if (content) _content = new ContentServer();
            AssetBundleManager manager = null;
            // Without a content server the manager gets an empty URL.
            EngineHost.Build(() => manager = Object.Instantiate(SceneParts.ManagerPrefab(_content?.Url ?? "")));
            EngineHost.RunFrames(1);
            // Without content the constructor stops here, one frame after the manager is built.
            if (!content) return;
            manager.LoadBundlesAsync();
            // With content, bundle loading starts and frames run until the manager reports
            // completion or the limit of 600 is reached.
            EngineHost.RunUntil(() => manager.GetStatus().Completed, 600);
        }

        /// <summary>
        /// Only the content server is stopped; the scenes and the manager are left as they are.
        /// </summary>
        public void Dispose() => _content?.Dispose();

        /// <summary>Loads the scenes as the boot's loader does and runs the frames in which the scene starts.</summary>
        public MainScene Load()
        {
            // The builders run inside LoadScenes, then three frames let the scene start; returning
            // this allows new MainScene().Load().
            _loader.LoadScenes();
            EngineHost.RunFrames(3);
            return this;
        }

        /// <summary>The project's event asset of that name.</summary>
        public T Ev<T>(string name) where T : ScriptableObject => _events.Get<T>(name);

        /// <summary>
        /// Order matters: Ar and the portals are made before MainSceneStart, which takes them, and
        /// the phases come after it because they are its children.
        /// </summary>
        private void BuildMain(Type[] phases)
        {
            Ar = Wire(new GameObject("ARManager").AddComponent<ARManager>(), Setup, ("_arCoreRootPrefab", _arCorePrefab.GetComponent<ARCoreHandler>()),
                ("_raiseCloudAnchorResolved", Ev<GameEventBool>("AnchorResolved")), ("_raiseArErrorOccurred", Ev<GameEventString>("ArError")),
                ("_resolveCloudAnchorError", "RESOLVE FAILED"), ("_createCloudAnchorError", "HOSTING FAILED"));

            // Portals returns the dimension setup and puts the two portal parts in out variables;
            // Portal is the outer one's Portal.
            var dimensions = SceneParts.Portals(Ev<GameEventBool>("DimensionSwitch"), out var outerPortal, out var innerPortal);
            Portal = outerPortal.Portal;
            SceneStart = Wire(new GameObject("MainSceneStart").AddComponent<MainSceneStart>(), Setup, ("_arManager", Ar),
                ("_dimensionSetup", dimensions), ("_outerCavePortal", outerPortal), ("_innerCavePortal", innerPortal));
            // Each phase becomes a child named after its type; its fields come from PhaseFields.
            foreach (var type in phases)
                Wire(Go(type.Name, SceneStart).AddComponent(type), Setup, PhaseFields(type));

            new GameObject("Analytics").AddComponent<FireBaseManager>();
            new GameObject("Network").AddComponent<EvritroNetworkManager>();
            Wire(new GameObject("SceneReloader").AddComponent<SceneReloader>(), Setup, ("_sceneLoader", _loader));

            Ui = SceneParts.Screens(Setup);
            // The screens are built by SceneParts.Screens, so their states get fields through
            // EngineHost.Set; passing true includes inactive states.
            foreach (var state in Ui.GetComponentsInChildren<UIState>(true))
                foreach (var (field, value) in StateFields(state.GetType())) EngineHost.Set(state, field, value);
            // The tap area raises PlacementClicked, the event PlacePortalPhase takes as
            // _onPortalPlacementClicked.
            PlacementTap = Wire(Go("TapArea", Ui.PlayspaceState).AddComponent<RaiseOnClick>(), Setup,
                ("_raiseOnClick", Ev<GameEvent>("PlacementClicked")));
        }

        /// <summary>
        /// Chosen by type name. The default arm covers BackToRealWorldPhase and any other type,
        /// giving each one an _onStart pair with BackToRealWorld. For example, Universe1Phase gets
        /// two pairs, ToUniverse1 and ToUniverse2.
        /// </summary>
        private (string, object)[] PhaseFields(Type phase) => phase.Name switch
        {
            nameof(IntroPhase) => new (string, object)[] { ("_onStopPhase", Ev<GameEventMultiPlayerState>("OnboardingStart")) },
            nameof(ScanEnvironmentPhase) => new (string, object)[] { ("_onCancelPhase", Ev<GameEvent>("Cancel")), ("_startPortalPlacement", Ev<GameEvent>("StartPlacement")) },
            nameof(PlacePortalPhase) => new (string, object)[]
            {
                ("_onCancelPhase", Ev<GameEvent>("Cancel")), ("_onPortalPlacementClicked", Ev<GameEvent>("PlacementClicked")),
                ("_portalPositionChosen", Ev<GameEventPose>("PortalPose")), ("_lookingAtScannedArea", Ev<GameEventBool>("LookingAtArea")),
                ("_cloudAnchorResolved", Ev<GameEventBool>("AnchorResolved")), ("_portalPlacementPreviewPrefab", _previewPrefab)
            },
            nameof(SyncAnchorPhase) => new (string, object)[] { ("_onCloudAnchorResolved", Ev<GameEventBool>("AnchorResolved")), ("_portalPositionChosen", Ev<GameEventPose>("PortalPose")) },
            nameof(OutsideCavePhase) => new (string, object)[] { ("_onStopPhase", Ev<GameEventBool>("DimensionSwitch")) },
            nameof(InsideCavePhase) => new (string, object)[]
            {
                ("_onGlyphUnlocked", Ev<GameEventGlyphSetup>("GlyphUnlocked")), ("_onStopPhase", Ev<GameEvent>("RequestUniverse1")),
                ("_requestTransitionToUniverse1", Ev<GameEvent>("RequestUniverse1")), ("_playerEnteredCave", Ev<GameEvent>("EnteredCave")),
                ("_spawnSolrivex", Ev<GameEvent>("SpawnSolrivex"))
            },
            nameof(Universe1Phase) => new (string, object)[] { ("_transitionToUniverse1", Ev<GameEvent>("ToUniverse1")), ("_onTransitionToUniverse2", Ev<GameEvent>("ToUniverse2")) },
            _ => new (string, object)[] { ("_onStart", Ev<GameEvent>("BackToRealWorld")) }
        };

        /// <summary>
        /// States not named here get an empty array, so the loop in BuildMain sets nothing on them.
        /// </summary>
        private (string, object)[] StateFields(Type state) => state.Name switch
        {
            nameof(ScanState) => new (string, object)[] { ("_onNextState", Ev<GameEvent>("StartPlacement")), ("_onboardingStart", Ev<GameEventMultiPlayerState>("OnboardingStart")) },
            nameof(PlayspaceState) => new (string, object)[] { ("_onNextState", Ev<GameEventPose>("PortalPose")) },
            nameof(PlayState) => new (string, object)[]
            {
                ("_onswitchDimensionPhase", Ev<GameEventBool>("DimensionSwitch")), ("_onCaveEntered", Ev<GameEvent>("EnteredCave")),
                ("_onGlyphyUnlocked", Ev<GameEventGlyphSetup>("GlyphUnlocked")), ("_onRequestToUniverse1", Ev<GameEvent>("RequestUniverse1"))
            },
            _ => new (string, object)[0]
        };

        /// <summary>
        /// The portal entry points sit one unit in front of and behind the cave origin, at z = 1
        /// and z = -1.
        /// </summary>
        private void BuildCave()
        {
            var cave = new GameObject("Cave");
            Wire(cave.AddComponent<CaveEnvironment>(), Setup,
                ("_portalEnterFrontPosition", Go("PortalFront", cave, new Vector3(0, 0, 1)).transform), ("_portalEnterBackPosition", Go("PortalBack", cave, new Vector3(0, 0, -1)).transform),
                ("_onGlyphUnlocked", Ev<GameEventGlyphSetup>("GlyphUnlocked")), ("_onTransitionToUniverse1", Ev<GameEvent>("ToUniverse1")),
                ("_cavePlatform", Primitive(cave.transform, "PlatformMesh")),
                ("_cameraGlitchTransition", Go("Glitch", cave).AddComponent<CameraGlitchTransition>()));
            // Without this, a second Cave load would keep switchers from the earlier load next to
            // the new ones.
            GlyphObjects.Clear();
            foreach (var glyph in Glyphs)
            {
                // The cube takes the glyph asset's name and gets a collider, a torchlight detector
                // and a switcher wired to its asset, its own MeshRenderer and the shared animation
                // settings.
                var go = Primitive(cave.transform, glyph.name);
                go.AddComponent<BoxCollider>();
                go.AddComponent<GlyphTorchlightDetector>();
                GlyphObjects.Add(Wire(go.AddComponent<GlyphStateSwitcher>(), Setup, ("_glyphSetup", glyph),
                    ("_renderers", new[] { go.GetComponent<MeshRenderer>() }), ("_animationSettings", _glyphSettings)));
            }
            Wire(new GameObject("CavePlatform").AddComponent<CavePlatform>(), Setup);
        }

        private void BuildUniverse1()
        {
            var universe = new GameObject("Universe1");
            var wormhole = Go("Wormhole", universe);
            // The wormhole starts inactive, with its WormholeScenario component added while
            // inactive.
            wormhole.SetActive(false);
            var clouds = Go("Clouds", universe).AddComponent<Animation>();
            // The Animation gets an empty clip under the name "Clouds".
            clouds.AddClip(new AnimationClip(), "Clouds");
            Wire(universe.AddComponent<Universe1Environment>(), Setup, ("_wormholeScenario", wormhole.AddComponent<WormholeScenario>()),
                ("_animationSlider", Wire(Go("Slider", universe).AddComponent<AnimationSlider>(), Setup)),
                ("_cloudsAnim", clouds), ("_onTransitionToUniverse2", Ev<GameEvent>("ToUniverse2")));
        }

        private void BuildUniverse2()
        {
            var universe = new GameObject("Universe2");
            // The black hole's renderer is that of a cube made by Primitive under the Universe2
            // object.
            Wire(universe.AddComponent<Universe2Environment>(), Setup,
                ("_blackholeMeshRenderer", Primitive(universe.transform, "Blackhole").GetComponent<MeshRenderer>()), ("_onBackToRealWorld", Ev<GameEvent>("BackToRealWorld")));
        }

        private void BuildCredits()
        {
            var credits = new GameObject("Credits");
            Wire(credits.AddComponent<CreditsEnvironment>(), Setup, ("_tiltBrush", Primitive(credits.transform, "TiltBrush").transform),
                ("_arCameraFeed", Go("Feed", credits).AddComponent<GenerateARCameraFeed>()));
        }

        /// <summary>
        /// Passing false to SetParent keeps the new cube's default local position, rotation and
        /// scale under the parent, so it sits at the parent's origin.
        /// </summary>
        private static GameObject Primitive(Transform parent, string name)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
