// The engine's part for the boot scene: builds the objects the boot scene holds, serves the content
// folder on this machine, runs frames in real time until boot ends, and prints the log.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evritro;
using Evritro.CMS;
using GoogleARCore;
using Temple.GameEvents;
using Temple.SceneLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

// Settings (README): content folder or base URL, expansion folder, ARCore, bundle cache, time limit.
var content = Setting("EVRITRO_CONTENT", Path.Combine(AppContext.BaseDirectory, "Content"));
// The base URL setting wins; only when it is unset is the content folder served here. An empty
// value is kept as is, unlike the values read through Setting.
var baseUrl = Environment.GetEnvironmentVariable("EVRITRO_BASE_URL") ?? Serve(content);
GooglePlayDownloader.ExpansionFolder = Setting("EVRITRO_OBB_FOLDER", null) ?? DefaultExpansionFolder();
// Enum.Parse throws on a name that matches no member, so a wrong ARCore setting stops the host
// before any scene is built.
Session.ApkAvailability = Enum.Parse<ApkAvailabilityStatus>(Setting("EVRITRO_ARCORE", nameof(ApkAvailabilityStatus.SupportedInstalled)));
Session.InstallationOutcome = Enum.Parse<ApkInstallationStatus>(Setting("EVRITRO_ARCORE_INSTALL", nameof(ApkInstallationStatus.Success)));
Caching.Folder = Setting("EVRITRO_CACHE", Caching.Folder);
var maxSeconds = float.Parse(Setting("EVRITRO_MAX_SECONDS", "30"));
Console.WriteLine($"[Host] content {baseUrl}, expansion folder {GooglePlayDownloader.ExpansionFolder}, ARCore {Session.ApkAvailability}, cache {Caching.Folder}");

// The Boot scene's builder fills this array. The frame loop pairs each entry with shown[] by
// index.
GameObject[] panels = null;
EngineHost.RegisterScene("Boot", () =>
{
    GameObject Panel(string name)
    {
        var panel = new GameObject(name);
        panel.SetActive(false);
        return panel;
    }
    // The order counts: entries 0 and 1 stop the frame loop through Stopped(), while entry 2 is
    // only logged.
    panels = new[] { Panel("UnsupportedPanel"), Panel("InstallationErrorPanel"), Panel("DownloadingPanel") };

    var managerPrefab = EngineHost.CreatePrefab("AssetBundleManager");
    // The value Set returns is kept and handed to the manager as its bundle handler.
    var downloader = EngineHost.Set(managerPrefab.AddComponent<AssetBundleDownloader>(), "_baseUrlProduction", baseUrl);
    var manager = managerPrefab.AddComponent<AssetBundleManager>();
    EngineHost.Set(manager, "_bundleHandler", downloader);
    EngineHost.Set(manager, "_onDownloading", ScriptableObject.CreateInstance<GameEventBool>());
    EngineHost.Set(manager, "_assetBundleAudio", new AssetBundleAudio());
    EngineHost.Set(manager, "_lyricsBundle", new AssetBundleLyrics());

    // The boot scene's loader covers the load with a fade, as a scene transition prefab.
    var fade = EngineHost.CreatePrefab("FadeTransition");
    fade.AddComponent<CanvasGroup>();
    // The loader is created in memory, not loaded as an asset. Its only scene is Main, the scene
    // Ended() waits for.
    var loadMain = ScriptableObject.CreateInstance<SceneLoader>();
    loadMain.name = "LoadMain";
    EngineHost.Set(loadMain, "_scenes", new[] { "Main" });
    EngineHost.Set(loadMain, "_transitionPrefab", fade.AddComponent<FadeSceneTransition>());

    // BootLogic gets the manager component built above in its prefab field.
    var boot = new GameObject("BootLogic").AddComponent<BootLogic>();
    EngineHost.Set(boot, "_assetBundleManagerPrefab", manager);
    EngineHost.Set(boot, "_loadNext", loadMain);
    EngineHost.Set(boot, "_unsupportedPanel", panels[0]);
    EngineHost.Set(boot, "_installationErrorPanel", panels[1]);
    EngineHost.Set(boot, "_downloadingPanel", panels[2]);
});
// Main builds nothing, so whether boot has ended depends only on the manager found through
// AssetBundleManager.Instance.
EngineHost.RegisterScene("Main", () => Debug.Log("[Main] The main scene's content is the host's; nothing more is built here."));
SceneManager.LoadScene("Boot");

// shown[i] holds the active state of panels[i] as last seen, so each change is logged once. seen
// keeps the order in which panels appeared, with repeats if a panel is shown again.
var shown = new bool[3];
var seen = new System.Collections.Generic.List<string>();
var clock = System.Diagnostics.Stopwatch.StartNew();
AssetBundleManager contentManager = null;
// The assignment inside the condition keeps the manager for the report. Because && stops early,
// the status is read only in Main with a live instance, and Unity's bool conversion treats a
// destroyed object as false.
bool Ended() => SceneManager.GetActiveScene().name == "Main" && (contentManager = AssetBundleManager.Instance) && contentManager.GetStatus().Completed;
// Showing the unsupported or installation-error panel ends the loop, and this counts as a stop
// with exit code 0.
bool Stopped() => shown[0] || shown[1];
while (!Ended() && !Stopped() && clock.Elapsed.TotalSeconds < maxSeconds)
{
    EngineHost.RunFrames(1);
    for (int i = 0; i < panels.Length; i++)
        if (panels[i] && panels[i].activeSelf != shown[i])
        {
            if (shown[i] = panels[i].activeSelf) seen.Add(panels[i].name);
            Console.WriteLine($"[Host] {panels[i].name} {(shown[i] ? "shown" : "hidden")}");
        }
    // Paces the loop to real time. For example, with Time.time at 1.25 s and 1200 ms elapsed, it
    // sleeps 50 ms; when engine time lags, Max clamps the sleep to 0.
    Thread.Sleep(Math.Max(0, (int)(Time.time * 1000 - clock.ElapsedMilliseconds)));
}

if (Ended())
{
    var audio = contentManager.AudioBundle.AudioAssets;
    var lyrics = contentManager.LyricsBundle.LyricsAssets;
    Console.WriteLine($"[Host] Boot ended in scene 'Main' after {Time.time:0.00} s; panels shown: {(seen.Count > 0 ? string.Join(", ", seen) : "none")}; content status {contentManager.GetStatus()}");
    Console.WriteLine($"[Host] Audio: '{audio.name}' (main track '{audio.MainTrack.name}'); lyrics: '{lyrics.name}' (first '{lyrics.GetLyrics(AssetBundleLyrics.LyricsId.Lyrics1).name}')");
    return 0;
}
// A timeout returns 1, while a stop on a panel returns 0.
Console.WriteLine(Stopped() ? "[Host] Boot stopped on a panel." : $"[Host] Boot did not end within {maxSeconds} s.");
return Stopped() ? 0 : 1;

// The property pattern rejects both null and an empty value, so either one falls back.
static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;

// A folder holding a main expansion file, so that boot proceeds.
static string DefaultExpansionFolder()
{
    var folder = Path.Combine(Path.GetTempPath(), "evritro-boot-obb");
    // CreateDirectory does nothing when the folder exists, so the folder is reused across runs and
    // the empty file is rewritten.
    Directory.CreateDirectory(folder);
    File.WriteAllText(Path.Combine(folder, "main.1.com.evritro.ar.obb"), "");
    return folder;
}

// Serves the folder over HTTP on the loopback address, on a free port.
static string Serve(string folder)
{
    // Port 0 lets the system pick a free port. The probe then releases it so HttpListener can bind
    // there.
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    var url = $"http://{IPAddress.Loopback}:{((IPEndPoint)probe.LocalEndpoint).Port}";
    probe.Stop();
    var listener = new HttpListener();
    // HttpListener requires a prefix that ends in a slash.
    listener.Prefixes.Add(url + "/");
    listener.Start();
    new Thread(() =>
    {
        // Serves one request at a time on a background thread, which does not keep the process
        // alive.
        while (true)
        {
            var context = listener.GetContext();
            // The leading slash is trimmed because Path.Combine would otherwise return the rooted
            // path by itself.
            var file = Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/'));
            var found = File.Exists(file);
            context.Response.StatusCode = found ? 200 : 404;
            if (found) context.Response.OutputStream.Write(File.ReadAllBytes(file));
            context.Response.Close();
            Console.WriteLine($"[Content server] GET {context.Request.Url.AbsolutePath} {context.Response.StatusCode}");
        }
    }) { IsBackground = true }.Start();
    return url;
}
