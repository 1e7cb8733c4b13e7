// What one device's main scene holds for a multiplayer game, built as the scene would hold it: the
// network manager with its prefabs, the screens, the AR session, the game phases, the scene
// registry with the cave and the other environments, and the music. The tests build it in their
// own process and the peer program in the other one.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Evritro.AR;
using Evritro.Analytics;
using Evritro.Audio;
using Evritro.Audio.Network;
using Evritro.CMS;
using Evritro.Environment;
using Evritro.GameElements;
using Evritro.GameElements.Glyphs;
using Evritro.GameEvents;
using Evritro.GamePhase;
using Evritro.Networking;
using Evritro.Onboarding;
using Evritro.UI;
using Evritro.UI.States;
using Evritro.VisualEffects;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;
using static Evritro.Peer.SceneParts;

namespace Evritro.Peer
{
    public sealed class DeviceScene
    {
        /// <summary>Game time runs at this multiple of real time on both devices, so their clocks
        /// keep pace with each other as two phones' clocks do, and the tests take seconds.</summary>
        public const double TimeScale = 4;
        private static readonly Stopwatch RealTime = Stopwatch.StartNew();
        private static double _lastFrame;
        private readonly List<Object> _built = new List<Object>();
        private AssetBundleManager _content;

        /// <summary>The scene's event assets, by what they carry; both ends of each link share one.</summary>
        public readonly EventAssets Events = new EventAssets();
        public readonly ARSceneSetup Setup = ScriptableObject.CreateInstance<ARSceneSetup>();
        public GlyphSetup[] Glyphs;
        public EvritroNetworkManager Manager;
        public UIStateMachine Ui;
        public MainSceneStart Main;
        public MusicManager Music;
        public Portal Portal;

        public Camera Camera => Setup.ArManager.GetActiveCamera();
        public string UiState => EngineHost.Get<UIState>(Ui, "_currentState")?.GetType().Name;
        public string Phase => EngineHost.Get<object>(EngineHost.Get<GamePhaseManager>(Main, "_gamePhaseManager"), "_currentPhase")?.GetType().Name;

        public string LobbyPlayers => UiState == nameof(MPHostLobbyState) || UiState == nameof(MPClientLobbyState)
            ? EngineHost.Get<TMP_Text>(EngineHost.Get<UIState>(Ui, "_currentState"), "_playerText").text : null;

        /// <summary>Where this device placed the portal, once placed.</summary>
        public string PortalPosition => Setup.ArPlayer
            ? string.Format(CultureInfo.InvariantCulture, "{0:F3},{1:F3},{2:F3}", Setup.ScenePose.position.x, Setup.ScenePose.position.y, Setup.ScenePose.position.z) : null;

        /// <summary>The music layers whose loop sources are unmuted, once the loops are built.</summary>
        public string UnmutedLayers
        {
            get
            {
                var sources = EngineHost.Get<AudioSource[]>(Music, "_loopAudioSources");
                return sources == null ? null : string.Join(",", Enum.GetValues(typeof(AudioLayer)).Cast<AudioLayer>().Where(l => !sources[(int)l * 2].mute));
            }
        }

        /// <summary>The player's taps after the intro: multiplayer, then host or join.</summary>
        public void Choose(bool host)
        {
            Ui.SingleOrMultiState.MultiplayerMode();
            if (host) Ui.MpHostOrJoinState.HostMode();
            else Ui.MpHostOrJoinState.JoinMode();
        }

        /// <summary>Taps a game code on the join screen's keypad.</summary>
        public void Type(string code)
        {
            var keys = EngineHost.Get<Button[]>(EngineHost.Get<GameCodePanel>(Ui.MpJoinPublicMenuState, "_gameCodePanel"), "_digitKeys");
            foreach (var digit in code) keys[digit - '0'].onClick.Invoke();
        }

        /// <summary>Taps the first game the private join list shows; false if it shows none.</summary>
        public bool TapFirstGame()
        {
            var slot = EngineHost.Get<GameObject>(Ui.MpJoinPrivateMenuState, "_multiplayerSlotParent").GetComponentsInChildren<MultiplayerGameSlot>().FirstOrDefault();
            if (slot) slot.OnPointerClick(null);
            return slot;
        }

        /// <summary>The player walks through the portal to half a metre beyond it, 2 cm a frame.</summary>
        public void WalkThroughPortal()
        {
            var to = Setup.ScenePose.position + Setup.ScenePose.forward * 0.5f;
            to.y = Camera.transform.position.y;
            Walk(Camera, to, RunFrame);
        }

        public T Event<T>(string name) where T : ScriptableObject => Events.Get<T>(name);

        /// <summary>Runs one frame, after a short sleep, of the real time since the last one.</summary>
        public static void RunFrame()
        {
            Thread.Sleep(2);
            var now = RealTime.Elapsed.TotalSeconds;
            EngineHost.RunFrames(1, (float)((now - _lastFrame) * TimeScale));
            _lastFrame = now;
        }

        /// <summary>The main scene at the manager's port and the discovery's broadcast port, whose
        /// host lobby and join list turn to public play after the given seconds alone; the
        /// environments' scene loads on the first frame, as the main scene's loader loads it. Runs
        /// until the screens show the single-or-multiplayer choice.</summary>
        public static DeviceScene Build(int port, int broadcastPort, float publicAfter = 600)
        {
            var d = new DeviceScene();
            _lastFrame = RealTime.Elapsed.TotalSeconds;
            EngineHost.RegisterScene("Environments", d.BuildEnvironments);
            EngineHost.Build(() => d.BuildMain(port, broadcastPort, publicAfter));
            d._content.LoadBundlesAsync();
            SceneManager.LoadScene("Environments", LoadSceneMode.Additive);
            // The player skips the intro (after the app's first run it ends by itself).
            var skip = EngineHost.Get<Button>(d.Ui.IntroSequenceState, "_skipButton");
            EngineHost.RunUntil(() =>
            {
                if (skip.gameObject.activeInHierarchy) skip.onClick.Invoke();
                return d.UiState == nameof(SingleOrMultiState);
            }, 60);
            return d;
        }

        private void BuildMain(int port, int broadcastPort, float publicAfter)
        {
            Glyphs = Enumerable.Range(1, 6).Select(i =>
            {
                var glyph = Add(ScriptableObject.CreateInstance<GlyphSetup>());
                glyph.name = "Glyph" + i;
                return EngineHost.Set(glyph, "_raiseUnlocked", Event<GameEventGlyphSetup>("glyphUnlocked"));
            }).ToArray();
            var dimensionSwitch = Event<GameEventBool>("dimensionSwitch");
            var cloudAnchorResolved = Event<GameEventBool>("cloudAnchorResolved");
            var portalPositionChosen = Event<GameEventPose>("portalPositionChosen");

            // Networking: the manager with its discovery, multicast lock and clock, and the prefabs it spawns.
            var avatar = Prefab<PlayerAvatar>("PlayerAvatar");
            var player = EngineHost.Set(Prefab<NetworkPlayer>("NetworkPlayer"), "_remoteVisualizePrefab", avatar.gameObject);
            var host = Prefab<HostCommunication>("HostCommunication");
            EngineHost.Set(host, "_allPlayersSynced", Event<GameEvent>("allPlayersSynced"));
            EngineHost.Set(host, "_firstClientEnteredCave", Event<GameEventInt>("firstClientEnteredCave"));
            EngineHost.Set(host, "_maskGazeCompleted", Event<GameEvent>("maskGazeCompleted"));
            EngineHost.Set(host, "_requestTransitionToUniverse1", Event<GameEvent>("requestUniverse1"));
            EngineHost.Set(host, "_glyphs", Glyphs);
            var timeSync = EngineHost.Set(Prefab<NetworkTimeSyncObject>("NetworkTimeSyncObject"), "_maxSampleLength", 10);
            Manager = Add(new GameObject("NetworkManager").AddComponent<EvritroNetworkManager>());
            EngineHost.Set(Manager, "m_NetworkPort", port);
            EngineHost.Set(Manager, "m_PlayerPrefab", player.gameObject);
            EngineHost.Set(Manager, "m_SpawnPrefabs", new List<GameObject> { host.gameObject, timeSync.gameObject });
            EngineHost.Set(Manager, "_hostCommunicationPrefab", host.gameObject);
            EngineHost.Set(Manager, "_showLog", true);
            EngineHost.Set(Manager.GetComponent<EvritroNetworkDiscovery>(), "m_BroadcastPort", broadcastPort);
            var clock = Add(Manager.gameObject.AddComponent<NetworkTimeManager>());
            EngineHost.Set(clock, "_syncObjectPrefab", timeSync);
            EngineHost.Set(clock, "_timeBetweenSyncs", 1f);
            Add(new GameObject("FireBase").AddComponent<FireBaseManager>());
            _content = Add(Object.Instantiate(ManagerPrefab("")));
            EngineHost.Set(_content.GetComponent<AssetBundleDownloader>(), "_isEnabled", false);

            // The screens.
            Ui = Add(Screens(Setup));
            EngineHost.Set(Ui.MpHostLobbyState, "_publicConnectTimeout", publicAfter);
            EngineHost.Set(Ui.MpJoinPrivateMenuState, "_publicConnectTimeout", publicAfter);
            EngineHost.Set(Ui.MpHostScan, "_onNextState", Event<GameEvent>("startPortalPlacement"));
            EngineHost.Set(Ui.MpHostScan, "_onboardingStart", Event<GameEventMultiPlayerState>("onboardingStart"));
            EngineHost.Set(Ui.MpClientScan1, "_onboardingStart", Event<GameEventMultiPlayerState>("onboardingStart"));
            EngineHost.Set(Ui.MpHostPlayspace, "_raisePositionClicked", Event<GameEvent>("portalPlacementClicked"));
            EngineHost.Set(Ui.MpHostSync1, "_onNextState", cloudAnchorResolved);
            EngineHost.Set(Ui.MpHostSync2, "_onCloudAnchorActive", Event<GameEvent>("cloudAnchorActive"));
            EngineHost.Set(Ui.MpHostSync2, "_onCloudAnchorSynced", Event<GameEvent>("allPlayersSynced"));
            EngineHost.Set(Ui.MpClientScan1, "_onNextState", Event<GameEvent>("clientScanFinished"));
            EngineHost.Set(Ui.MpClientScan2, "_onNextState", cloudAnchorResolved);
            EngineHost.Set(Ui.MpClientSync, "_onNextState", Event<GameEvent>("allPlayersSynced"));
            EngineHost.Set(Ui.PlayState, "_onswitchDimensionPhase", dimensionSwitch);
            EngineHost.Set(Ui.PlayState, "_onCaveEntered", Event<GameEvent>("playerEnteredCave"));
            EngineHost.Set(Ui.PlayState, "_onGlyphyUnlocked", Event<GameEventGlyphSetup>("glyphUnlocked"));

            // The AR session: the ARCore root prefab with the device camera, and the manager.
            var arCore = ArCorePrefab(60f);
            var arManager = Add(new GameObject("ARManager").AddComponent<ARManager>());
            EngineHost.Set(arManager, "_arCoreRootPrefab", arCore);
            EngineHost.Set(arManager, "_raiseCloudAnchorResolved", cloudAnchorResolved);

            // The scene registry, the portal pair and the dimensions.
            var torch = Prefab<ARPlayer>("ARPlayer");
            EngineHost.Set(torch, "_torchlight", Go("Torch", torch).AddComponent<PlayerTorch>());
            EngineHost.Set(torch, "_onSwitchedDimension", dimensionSwitch);
            EngineHost.Set(Setup, "_playerPrefab", torch.gameObject);
            EngineHost.Set(Setup, "_anchorCubePrefab", EngineHost.CreatePrefab("AnchorCube"));
            EngineHost.Set(Setup, "_onDimensionSwitch", dimensionSwitch);
            var dimensions = Portals(dimensionSwitch, out var outer, out var inner);
            Portal = outer.Portal;

            // The game phases, children of the scene's start.
            Main = Add(new GameObject("MainSceneStart").AddComponent<MainSceneStart>());
            EngineHost.Set(Main, "_arManager", arManager);
            EngineHost.Set(Main, "_dimensionSetup", dimensions);
            EngineHost.Set(Main, "_outerCavePortal", outer);
            EngineHost.Set(Main, "_innerCavePortal", inner);
            var intro = AddPhase<IntroPhase>();
            EngineHost.Set(intro, "_onStopPhase", Event<GameEventMultiPlayerState>("onboardingStart"));
            EngineHost.Set(AddPhase<ScanEnvironmentPhase>(), "_startPortalPlacement", Event<GameEvent>("startPortalPlacement"));
            var place = AddPhase<PlacePortalPhase>();
            EngineHost.Set(place, "_onPortalPlacementClicked", Event<GameEvent>("portalPlacementClicked"));
            EngineHost.Set(place, "_portalPositionChosen", portalPositionChosen);
            EngineHost.Set(place, "_cloudAnchorResolved", cloudAnchorResolved);
            EngineHost.Set(place, "_portalPlacementPreviewPrefab", Prefab<PortalPlacementPreview>("PortalPreview").gameObject);
            var sync = AddPhase<SyncAnchorPhase>();
            EngineHost.Set(sync, "_onCloudAnchorResolved", cloudAnchorResolved);
            EngineHost.Set(sync, "_onAllPlayersSynced", Event<GameEvent>("allPlayersSynced"));
            EngineHost.Set(sync, "_clientScanFinished", Event<GameEvent>("clientScanFinished"));
            EngineHost.Set(sync, "_cloudAnchorActive", Event<GameEvent>("cloudAnchorActive"));
            EngineHost.Set(sync, "_portalPositionChosen", portalPositionChosen);
            var outside = AddPhase<OutsideCavePhase>();
            EngineHost.Set(outside, "_onStopPhase", dimensionSwitch);
            EngineHost.Set(outside, "_onFirstClientEnteredCave", Event<GameEventInt>("firstClientEnteredCave"));
            var inside = AddPhase<InsideCavePhase>();
            EngineHost.Set(inside, "_onGlyphUnlocked", Event<GameEventGlyphSetup>("glyphUnlocked"));
            EngineHost.Set(inside, "_playerEnteredCave", Event<GameEvent>("playerEnteredCave"));

            // The music: one clip per layer from the content, the beam layer's own (not in the content).
            Music = Add(new GameObject("MusicManager").AddComponent<MusicManager>());
            EngineHost.Set(Music, "_layerClips", Enum.GetValues(typeof(AudioLayer)).Cast<AudioLayer>().Select(layer => new AudioLayerClip
            {
                Layer = layer, UnlockGlyphLayers = new List<GlyphSetup>(), LoadFromAsset = layer != AudioLayer.BeamLoop
            }).ToArray());
            EngineHost.Set(Music, "_laserBeamClip", AudioLayer.BeamLoop);
            EngineHost.Set(Music, "_loopAudioSourcePrefab", Prefab<AudioSource>("LoopSource").gameObject);
            EngineHost.Set(Music, "_onStartLoop", portalPositionChosen);
            EngineHost.Set(Music, "_onSwitchDimension", dimensionSwitch);
            EngineHost.Set(Music, "_onGlyphUnlocked", Event<GameEventGlyphSetup>("glyphUnlocked"));
            EngineHost.Set(Music, "_onStartMusicRequest", Event<GameEvent>("startMusic"));
            FillAll();
        }

        /// <summary>The cave with its platform, the two universes and the credits, which register
        /// themselves with the scene registry when they start.</summary>
        private void BuildEnvironments()
        {
            var cave = Add(new GameObject("Cave").AddComponent<CaveEnvironment>());
            EngineHost.Set(cave, "_onGlyphUnlocked", Event<GameEventGlyphSetup>("glyphUnlocked"));
            var glitch = Go("Glitch", cave).AddComponent<CameraGlitchTransition>();
            glitch.gameObject.AddComponent<GenerateARCameraFeed>();
            EngineHost.Set(glitch, "duration", 1f);
            EngineHost.Set(glitch, "cooldownFraction", 0.25f);
            EngineHost.Set(cave, "_cameraGlitchTransition", glitch);
            Add(new GameObject("CavePlatform").AddComponent<CavePlatform>());
            Add(new GameObject("Universe1").AddComponent<Universe1Environment>());
            var universe2 = Add(new GameObject("Universe2").AddComponent<Universe2Environment>());
            var blackHole = Go("BlackHole", universe2);
            blackHole.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            EngineHost.Set(universe2, "_blackholeMeshRenderer", blackHole.AddComponent<MeshRenderer>());
            var credits = Add(new GameObject("Credits").AddComponent<CreditsEnvironment>());
            var shards = Go("Shards", credits);
            shards.AddComponent<ParticleSystemRenderer>();
            EngineHost.Set(credits, "_shards", shards.AddComponent<ParticleSystem>());
            var tiltBrush = Go("TiltBrush", credits);
            tiltBrush.AddComponent<MeshRenderer>();
            EngineHost.Set(credits, "_tiltBrush", tiltBrush.transform);
            EngineHost.Set(credits, "_arCameraFeed", credits.gameObject.AddComponent<GenerateARCameraFeed>());
            FillAll();
        }

        private T Add<T>(T obj) where T : Object
        {
            _built.Add(obj);
            return obj;
        }

        private T Prefab<T>(string name) where T : Component => Add(EngineHost.CreatePrefab(name).AddComponent<T>());

        private T AddPhase<T>() where T : Component => Add(Go(typeof(T).Name, Main).AddComponent<T>());

        private void FillAll()
        {
            foreach (var obj in _built.ToList())
            {
                var components = obj is Component c ? c.GetComponentsInChildren<Component>(true) : new Component[0];
                foreach (var target in components.Cast<Object>().Append(obj).Distinct()) Wire(target, Setup);
            }
            _built.Clear();
        }
    }
}
