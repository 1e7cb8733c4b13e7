/*
 * Drives BootLogic through its start-up inside EngineHost's simulated engine and checks which
 * outcome it reaches for each ARCore availability and expansion-file state. The constructor resets
 * TestWorld and registers a "Main" scene whose load only increments _mainLoads, so a test can
 * count how often boot loaded the next scene. Each test first sets the Session or
 * GooglePlayDownloader state it wants, then calls BuildBootScene, then runs the engine and
 * inspects the three panels, the log and AssetBundleManager.Instance. The ContentServer field
 * supplies the manager prefab's URL and is disposed after each test.
 */
using System;
using System.IO;
using Evritro.CMS;
using Evritro.Peer;
using GoogleARCore;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 1: BootLogic's start, as the boot scene holds it.</summary>
    public class BootTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs a new BootTests for each Fact, so each test gets its own server, and
        /// Dispose releases it.
        /// </summary>
        private readonly ContentServer _server = new ContentServer();
        /// <summary>
        /// BuildBootScene creates these panels inactive, so a test reads activeSelf to see which
        /// one BootLogic turned on.
        /// </summary>
        private GameObject _unsupported, _installationError, _downloading;
        private int _mainLoads;

        public BootTests()
        {
            TestWorld.Reset();
            // A boot that loads the next scene twice, or not at all, shows here as a count other
            // than 1.
            EngineHost.RegisterScene("Main", () => _mainLoads++);
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Tests set Session and GooglePlayDownloader state before calling this, because BootLogic
        /// is created inside Build.
        /// </summary>
        private void BuildBootScene() => EngineHost.Build(() =>
        {
            GameObject Panel(string name)
            {
                var panel = new GameObject(name);
                panel.SetActive(false);
                return panel;
            }
            _unsupported = Panel("Unsupported");
            _installationError = Panel("InstallationError");
            _downloading = Panel("Downloading");
            // The loader gets TestWorld's fade prefab as its transition and is what BootLogic
            // receives as _loadNext.
            var loader = EngineHost.Set(TestWorld.Loader("LoadMain", "Main"), "_transitionPrefab", TestWorld.FadePrefab());
            var boot = new GameObject("Boot").AddComponent<BootLogic>();
            EngineHost.Set(boot, "_assetBundleManagerPrefab", SceneParts.ManagerPrefab(_server.Url));
            EngineHost.Set(boot, "_loadNext", loader);
            EngineHost.Set(boot, "_unsupportedPanel", _unsupported);
            EngineHost.Set(boot, "_installationErrorPanel", _installationError);
            EngineHost.Set(boot, "_downloadingPanel", _downloading);
        });

        /// <summary>
        /// Boot counts as ended only when Main is active, the manager exists and it reports
        /// Completed. The middle check uses Unity's object truthiness, so a destroyed manager
        /// counts as missing.
        /// </summary>
        private static bool BootEnded() => SceneManager.GetActiveScene().name == "Main"
            && AssetBundleManager.Instance && AssetBundleManager.Instance.GetStatus().Completed;

        [Fact]
        public void BootLoadsTheNextSceneAndTheDownloadedContent()
        {
            BuildBootScene();

            Assert.True(EngineHost.RunUntil(BootEnded, 600));
            var manager = AssetBundleManager.Instance;
            Assert.Equal(1, _mainLoads);
            // The manager must outlive the boot scene, so it has to sit in the DontDestroyOnLoad
            // scene.
            Assert.Equal("DontDestroyOnLoad", manager.gameObject.scene.name);
        }

        [Fact]
        public void AnUnsupportedDeviceShowsTheUnsupportedPanel()
        {
            Session.ApkAvailability = ApkAvailabilityStatus.UnsupportedDeviceNotCapable;
            BuildBootScene();

            EngineHost.RunSeconds(1);
            Assert.True(_unsupported.activeSelf);
            Assert.True(TestWorld.Logged("Error: Unsupported Device Not Capable"));
            Assert.Equal(0, _mainLoads);
            // Unity's bool conversion is false for a null or destroyed object, so this holds only
            // when no manager is alive.
            Assert.False(AssetBundleManager.Instance);
        }

        [Fact]
        public void AMissingARCoreIsInstalledAndCheckedAgain()
        {
            // SupportedNotInstalled leads through an install whose result is logged, followed by a
            // second availability check that reports the device as installed.
            Session.ApkAvailability = ApkAvailabilityStatus.SupportedNotInstalled;
            BuildBootScene();

            Assert.True(EngineHost.RunUntil(BootEnded, 600));
            Assert.True(TestWorld.Logged("Log: Installation result: Success"));
            Assert.True(TestWorld.Logged("Log: Supported and installed"));
        }

        [Fact]
        public void AFailedInstallShowsTheInstallationErrorPanel()
        {
            Session.ApkAvailability = ApkAvailabilityStatus.SupportedApkTooOld;
            Session.InstallationOutcome = ApkInstallationStatus.ErrorUserDeclined;
            BuildBootScene();

            EngineHost.RunSeconds(1);
            Assert.True(_installationError.activeSelf);
            Assert.True(TestWorld.Logged("Error: Error installing ARCore"));
            Assert.Equal(0, _mainLoads);
        }

        [Fact]
        public void BootWaitsWithThePanelUntilTheExpansionFileArrives()
        {
            // An empty expansion folder holds boot at the downloading panel, and the
            // supported-and-installed log line never appears.
            GooglePlayDownloader.ExpansionFolder = Directory.CreateDirectory(Path.Combine(TestWorld.Root, "empty")).FullName;
            BuildBootScene();

            EngineHost.RunSeconds(5);
            Assert.True(_downloading.activeSelf);
            Assert.False(TestWorld.Logged("Log: Supported and installed"));

            // Writing the expected file name ends the wait. Six seconds are run before the panel
            // is checked.
            File.WriteAllText(Path.Combine(GooglePlayDownloader.ExpansionFolder, "main.2.com.evritro.ar.obb"), "");
            EngineHost.RunSeconds(6);
            Assert.False(_downloading.activeSelf);
            Assert.True(EngineHost.RunUntil(BootEnded, 600));
        }
    }
}
