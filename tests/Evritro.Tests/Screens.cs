using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Evritro.Analytics;
using Evritro.AR;
using Evritro.CMS;
using Evritro.Device;
using Evritro.GamePhase;
using Evritro.Networking;
using Evritro.Onboarding;
using Evritro.Peer;
using Evritro.UI;
using Firebase;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Object = UnityEngine.Object;
using static Evritro.Peer.SceneParts;

namespace Evritro.Tests
{
    /// <summary>The main scene's screens as the scene joins them: the state machine with every state, each
    /// state's panels under its root canvas (inactive until shown) and its own event assets; the AR manager
    /// and scene registry, started by the main scene's start with the intro as its phase; a network manager
    /// on free loopback ports; analytics; the content manager; the reloader. Serialized fields of the game's
    /// own components are filled by type, the way the scene points them at their children.</summary>
    internal sealed class Screens
    {
        public UIStateMachine Machine;
        public EvritroNetworkManager Network;
        public AssetBundleManager Content;
        public ARSceneSetup Setup;
        public FireBaseManager Analytics;
        public Camera Camera;

        /// <summary>Builds the scene, runs its first two frames (every Start, so the states are initialised;
        /// then the main scene's start enters the intro) and waits until analytics is ready. The content
        /// manager downloads from contentUrl once asked.</summary>
        public static Screens Build(string contentUrl = null)
        {
            var s = new Screens();
            ARManager ar = null;
            NetworkMatch.registryFolder = Path.Combine(TestWorld.Root, "matches");
            EngineHost.Build(() =>
            {
                s.Setup = Wire(ScriptableObject.CreateInstance<ARSceneSetup>(), null);
                s.Machine = SceneParts.Screens(s.Setup);
                Field<AudioSource>(s.Machine, "_uiAudioSource").clip = new AudioClip();
                ar = Wire(new GameObject("AR").AddComponent<ARManager>(), s.Setup, ("_arCoreRootPrefab", ArCorePrefab(0f)));
                // The main scene's start, which starts the AR session and enters the intro, its first phase.
                var start = Wire(new GameObject("MainSceneStart").AddComponent<MainSceneStart>(), s.Setup, ("_arManager", ar),
                    ("_outerCavePortal", Wire(new GameObject("Portal").AddComponent<OuterCavePortal>(), s.Setup)), ("_innerCavePortal", new GameObject("Inner").AddComponent<InnerCavePortal>()));
                Wire(SceneParts.Go("IntroPhase", start).AddComponent<IntroPhase>(), s.Setup);

                s.Network = new GameObject("Network").AddComponent<EvritroNetworkManager>();
                s.Network.networkPort = TestWorld.FreePort();
                s.Network.GetComponent<EvritroNetworkDiscovery>().broadcastPort = TestWorld.FreePort(SocketType.Dgram, ProtocolType.Udp);
                var host = EngineHost.CreatePrefab("HostCommunication");
                host.AddComponent<NetworkIdentity>();
                EngineHost.Set(host.AddComponent<HostCommunication>(), "_arSceneSetup", s.Setup);
                // The player object's own part is the networking's; here it is a bare networked object.
                s.Network.playerPrefab = EngineHost.CreatePrefab("Player");
                s.Network.playerPrefab.AddComponent<NetworkIdentity>();
                s.Network.spawnPrefabs.Add(host);
                EngineHost.Set(s.Network, "_hostCommunicationPrefab", host);
                EngineHost.Set(s.Network, "_maxSecondsSpentLookingForOtherHosts", 0.2f);

                s.Analytics = new GameObject("Analytics").AddComponent<FireBaseManager>();
                s.Content = Object.Instantiate(ManagerPrefab(contentUrl));
                Wire(new GameObject("Reloader").AddComponent<SceneReloader>(), s.Setup, ("_sceneLoader", TestWorld.Loader("Reload", "Main")));
            });

            s.Camera = ar.GetActiveCamera();
            EngineHost.RunFrames(2);
            // Firebase reports ready, or logs that it cannot be, through a task continuation on the thread pool.
            if (!SpinWait.SpinUntil(() => EngineHost.Get<bool>(s.Analytics, "_fireBaseReady")
                    || TestWorld.Logged($"Error: Could not resolve all Firebase dependencies: {FirebaseApp.DependencyStatusOnDevice}"), 5000))
                throw new TimeoutException("Firebase did not answer.");
            return s;
        }

        /// <summary>A new object in the scene holding the component, its fields filled as the scene's are.</summary>
        public T Add<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.AddComponent<RectTransform>();
            return Wire(go.GetComponent<T>() ?? go.AddComponent<T>(), Setup);
        }

        public bool Is(UIState state) => Machine.IsCurrentState(state);

        /// <summary>Requests the state and runs the frames of its show.</summary>
        public void Go(UIState state)
        {
            Machine.TransitionToState(state);
            EngineHost.RunSeconds(0.3f);
        }

        /// <summary>Presses a button: runs its handler and the frames of the screens' fades.</summary>
        public static void Press(Action handler)
        {
            handler();
            EngineHost.RunSeconds(0.3f);
        }

        /// <summary>Whether the screen or panel is up: active and fully shown.</summary>
        public static bool Shown(Component c)
        {
            var group = c.GetComponent<CanvasGroup>();
            return c.gameObject.activeInHierarchy && (group == null || group.alpha == 1f);
        }

        public void Point(bool atFloor) => Camera.transform.rotation = Quaternion.Euler(atFloor ? 45f : 0f, 0f, 0f);

        public static string Text(object target, string name) => Field<TMPro.TMP_Text>(target, name).text;

        /// <summary>A serialized field of a game object; a component field of GameObject type gives its object.</summary>
        public static T Field<T>(object target, string name)
        {
            var value = EngineHost.Get<object>(target, name);
            return typeof(T) == typeof(GameObject) && value is Component c ? (T)(object)c.gameObject : (T)value;
        }
    }
}
