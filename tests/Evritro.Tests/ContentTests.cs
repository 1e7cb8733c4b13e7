/*
 * Checks AssetBundleManager's download of the audio and lyrics bundles against a ContentServer.
 * StartManager builds the manager from its prefab, records every value raised on its
 * _onDownloading event into _downloading, and starts LoadBundlesAsync. Each test then runs the
 * engine until the status reports Completed and checks the loaded assets, the server's request
 * counts and the log.
 */
using System;
using System.Collections.Generic;
using Evritro.Audio;
using Evritro.CMS;
using Evritro.Peer;
using Temple.GameEvents;
using UnityEngine;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 2: AssetBundleManager.LoadBundlesAsync against a content server.</summary>
    public class ContentTests
    {
        /// <summary>
        /// xUnit builds a new instance for each Fact, so this list starts empty in every test.
        /// </summary>
        private readonly List<bool> _downloading = new List<bool>();

        public ContentTests() => TestWorld.Reset();

        private AssetBundleManager StartManager(ContentServer server)
        {
            AssetBundleManager manager = null;
            EngineHost.Build(() => manager = UnityEngine.Object.Instantiate(SceneParts.ManagerPrefab(server.Url)));
            // The listener is attached before LoadBundlesAsync so that the first value raised is
            // not missed.
            EngineHost.Get<GameEventBool>(manager, "_onDownloading").AddAction(manager, (sender, value) => _downloading.Add(value));
            manager.LoadBundlesAsync();
            return manager;
        }

        [Fact]
        public void LoadBundlesDownloadsTheAudioAndLyricsBundles()
        {
            using var server = new ContentServer();
            var manager = StartManager(server);

            Assert.True(EngineHost.RunUntil(() => manager.GetStatus().Completed, 600));
            Assert.Equal("C=T S=T D=F", manager.GetStatus().ToString());
            // True is raised twice during the download and false once at the end.
            Assert.Equal(new[] { true, true, false }, _downloading);
            Assert.Equal("_drumsLoop bundle", manager.AudioBundle.AudioAssets.GetLoop(AudioLayer.Drums).name);
            Assert.Equal("_lyrics3 bundle", manager.LyricsBundle.LyricsAssets.GetLyrics(AssetBundleLyrics.LyricsId.Lyrics3).name);
        }

        [Fact]
        public void AMissingOrZeroVersionFileGivesTheDefaults()
        {
            // Both a missing audio version file and a lyrics version of 0 lead to the Resources
            // defaults, and neither bundle is requested.
            using var server = new ContentServer(audioVersion: null, lyricsVersion: "0");
            var manager = StartManager(server);

            Assert.True(EngineHost.RunUntil(() => manager.GetStatus().Completed, 600));
            Assert.Equal("DefaultMainTrack", manager.AudioBundle.AudioAssets.MainTrack.name);
            Assert.Equal("DefaultLyrics1", manager.LyricsBundle.LyricsAssets.GetLyrics(AssetBundleLyrics.LyricsId.Lyrics1).name);
            Assert.Equal(0, server.Count("/Android/audiobundle") + server.Count("/Android/lyricsbundle"));
        }

        [Fact]
        public void ACachedVersionIsNotDownloadedAgain()
        {
            using var server = new ContentServer();
            var manager = StartManager(server);
            Assert.True(EngineHost.RunUntil(() => manager.GetStatus().Completed, 600));
            // Cleared so that only the second run's values are compared below.
            _downloading.Clear();

            var completions = 0;
            manager.OnComplete = status => completions++;
            manager.LoadBundlesAsync();

            Assert.True(EngineHost.RunUntil(() => completions == 1, 600));
            // The audio bundle is still requested only once in total, because version 3 was cached
            // by the first run.
            Assert.Equal(1, server.Count("/Android/audiobundle"));
            Assert.Equal(new[] { false }, _downloading);
            Assert.True(TestWorld.Logged("Log: [AssetBundleDownloader] audiobundle v3 already downloaded."));
            Assert.Equal("_mainTrack bundle", manager.AudioBundle.AudioAssets.MainTrack.name);
        }

        [Fact]
        public void ASecondDownloadWhileOneRunsIsRefused()
        {
            using var server = new ContentServer();
            var downloader = StartManager(server).GetComponent<AssetBundleDownloader>();
            var refusedCalls = 0;

            // This call comes while the manager's own download is running, so it is refused and
            // its callback never runs.
            downloader.DownloadAssetBundleAsync("lyricsbundle", "LyricsVersion.txt", bundle => refusedCalls++);

            Assert.True(TestWorld.Logged("Error: [AssetBundleDownloader] Already downloading an AssetBundle"));
            EngineHost.RunSeconds(2);
            Assert.Equal(0, refusedCalls);
        }
    }
}
