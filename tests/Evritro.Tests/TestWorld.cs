/*
 * Provides test support that resets a simulated engine and device to a known baseline, builds test
 * objects, and runs a loopback HTTP server serving version files and JSON-described bundles. Reset
 * deletes a per-process temp root and rebuilds the expansion folder and file under it. It also
 * points the cache and cloud-anchor folders there and restores the device, permission, network and
 * ARCore settings. The other helpers set serialized fields through EngineHost, call methods by
 * reflection, clone state behaviours and find free loopback ports. ContentServer records every
 * request path and answers from its Files map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Evritro.CMS;
using GoogleARCore;
using Temple.SceneLoader;
using UnityEngine;

namespace Evritro.Tests
{
    /// <summary>Empties the world and puts the device settings back: ARCore installed and tracking, the
    /// expansion file present, an empty bundle cache, an empty cloud-anchor registry, a full-screen
    /// portrait safe area.</summary>
    internal static class TestWorld
    {
        /// <summary>
        /// The process id keeps test processes running at the same time from sharing or deleting
        /// each other's folders.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "evritro-tests-" + System.Environment.ProcessId);

        public static void Reset()
        {
            EngineHost.Reset();
            // Deleting the whole root recursively clears the bundle cache, cloud anchors and
            // expansion folder in one step.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            Session.ApkAvailability = ApkAvailabilityStatus.SupportedInstalled;
            Session.InstallationOutcome = ApkInstallationStatus.Success;
            // CreateDirectory rebuilds the expansion folder that the delete just removed.
            GooglePlayDownloader.ExpansionFolder = Directory.CreateDirectory(Path.Combine(Root, "obb")).FullName;
            // Only the presence of this named file matters here.
            File.WriteAllText(Path.Combine(GooglePlayDownloader.ExpansionFolder, "main.1.com.evritro.ar.obb"), "");
            Caching.Folder = Path.Combine(Root, "cache");
            SimulatedDevice.SessionFailure = SessionStatus.None;
            // The nested assignments set width 1080 and height 1920 first, so the safe area covers
            // the whole portrait screen.
            Screen.safeArea = new Rect(0, 0, Screen.width = 1080, Screen.height = 1920);
            SimulatedDevice.HostingResponse = GoogleARCore.CrossPlatform.CloudServiceResponse.Success;
            SimulatedDevice.CloudAnchorFolder = Path.Combine(Root, "cloud-anchors");
            // A new run of the app: the intro video plays again.
            typeof(Evritro.UI.States.IntroSequenceState).GetField("_introPlayCount", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
            // The chained assignment sets both flags to true.
            Application.userAuthorizationGranted = Application.userGrantsRequests = true;
            Firebase.FirebaseApp.DependencyStatusOnDevice = Firebase.DependencyStatus.Available;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>Sets a serialized field, as the scene does; chains.</summary>
        public static T With<T>(this T target, string field, object value) => EngineHost.Set(target, field, value);

        /// <summary>EngineHost.Build that hands back what the build made.</summary>
        public static T Build<T>(Func<T> build)
        {
            // The lambda captures this local, so the value returned is whatever the delegate
            // assigned by the time EngineHost.Build returns, or default(T) if it never ran.
            T made = default;
            EngineHost.Build(() => made = build());
            return made;
        }

        /// <summary>Sends a message that the engine sends from its rendering (e.g. OnRenderImage).</summary>
        public static void Message(object target, string name, params object[] args)
            => target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>A state's behaviour as the Animator makes it: a copy of the controller's asset
        /// (which gets no messages itself) with the asset's serialized fields.</summary>
        public static T StateBehaviour<T>(params (string field, object value)[] fields) where T : StateMachineBehaviour
        {
            // Passing true lets a non-public parameterless constructor be used.
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            // Fields are set on the asset before cloning, so the copy carries them.
            foreach (var (field, value) in fields) EngineHost.Set(asset, field, value);
            // Only the clone is returned; the asset itself is left as the template.
            return UnityEngine.Object.Instantiate(asset);
        }

        /// <summary>A port free on the loopback address for that kind of socket.</summary>
        public static int FreePort(SocketType type = SocketType.Stream, ProtocolType protocol = ProtocolType.Tcp)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, type, protocol);
            // Binding to port 0 lets the OS choose an unused port, which is read back from
            // LocalEndPoint.
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        /// <summary>
        /// Only an exact whole-line match counts.
        /// </summary>
        public static bool Logged(string line) => EngineHost.LogLines.Contains(line);

        public static SceneLoader Loader(string name, params string[] scenes)
        {
            var loader = ScriptableObject.CreateInstance<SceneLoader>();
            loader.name = name;
            // Set returns the loader, so the configured instance is handed back.
            return EngineHost.Set(loader, "_scenes", scenes);
        }

        public static FadeSceneTransition FadePrefab()
        {
            var prefab = EngineHost.CreatePrefab("Fade");
            // The CanvasGroup is added before FadeSceneTransition, so it is already there when
            // that component is added.
            prefab.AddComponent<CanvasGroup>();
            return prefab.AddComponent<FadeSceneTransition>();
        }
    }

    /// <summary>A content server on the loopback address and a free port: version files and bundles.</summary>
    internal sealed class ContentServer : IDisposable
    {
        private static readonly string[] AudioFields = { "_mainTrack", "_baseLoop", "_clapsLoop", "_drumsLoop", "_keysLoop", "_midDrumLoop", "_organLoop", "_percussionLoop", "_sampleSoundsLoop", "_tablaLoop" };
        private readonly HttpListener _listener = new HttpListener();

        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        /// <summary>
        /// This is a concurrent queue because Serve enqueues on a background task while tests read
        /// it.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public string Url { get; }

        public ContentServer(string audioVersion = "3", string lyricsVersion = "2")
        {
            // Passing null leaves the version file out, so requests for it get 404.
            if (audioVersion != null) Files["/AudioVersion.txt"] = audioVersion;
            if (lyricsVersion != null) Files["/LyricsVersion.txt"] = lyricsVersion;
            Files["/Android/audiobundle"] = Bundle("audiobundle", "AudioAssets", typeof(AudioAssets), nameof(AudioClip), AudioFields);
            // The lyrics bundle has five fields, _lyrics1 through _lyrics5.
            Files["/Android/lyricsbundle"] = Bundle("lyricsbundle", "LyricsAssets", typeof(LyricsAssets), nameof(GameObject), Enumerable.Range(1, 5).Select(i => $"_lyrics{i}"));

            Url = $"http://{IPAddress.Loopback}:{TestWorld.FreePort()}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Counts how many requests had exactly this path, including repeated requests.
        /// </summary>
        public int Count(string path) => Requests.Count(r => r == path);

        // Each asset field names a placeholder "<field> bundle".
        private static string Bundle(string name, string asset, Type type, string kind, IEnumerable<string> fields)
            => JsonSerializer.Serialize(new
            {
                name,
                assets = new Dictionary<string, object>
                {
                    [asset] = new { type = type.FullName, fields = fields.ToDictionary(f => f, f => new Dictionary<string, string> { [kind] = f + " bundle" }) }
                }
            });

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes the pending GetContextAsync throw, and returning ends
                // the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                Requests.Enqueue(path);
                // On a miss, TryGetValue leaves body null, so only a 404 status is sent with no
                // body.
                context.Response.StatusCode = Files.TryGetValue(path, out var body) ? 200 : 404;
                if (body != null) context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        }

        /// <summary>
        /// Closing the listener stops Serve through the exception caught in its loop.
        /// </summary>
        public void Dispose() => _listener.Close();
    }
}
