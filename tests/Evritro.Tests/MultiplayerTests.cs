using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Evritro.Audio.Network;
using Evritro.GamePhase;
using Evritro.Networking;
using Evritro.Peer;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Jobs 18 to 24: this process is one device, a peer program (tests/Evritro.Peer) the
    /// other, on free loopback ports with their own matchmaker and cloud anchor folders.</summary>
    public class MultiplayerTests : IDisposable
    {
        private readonly int _port = TestWorld.FreePort(SocketType.Stream, ProtocolType.Tcp);
        private readonly int _broadcastPort = TestWorld.FreePort(SocketType.Dgram, ProtocolType.Udp);
        private Peer _peer;

        public MultiplayerTests()
        {
            TestWorld.Reset();
            NetworkMatch.registryFolder = Directory.CreateDirectory(Path.Combine(TestWorld.Root, "matchmaker")).FullName;
            SimulatedDevice.CloudAnchorFolder = Directory.CreateDirectory(Path.Combine(TestWorld.Root, "anchors")).FullName;
        }

        public void Dispose()
        {
            _peer?.Dispose();
            TestWorld.Reset();
            EngineHost.RunFrames(1);
        }

        /// <summary>This device; a public player's screens turn to public play after two seconds alone.</summary>
        private DeviceScene Build(bool isPublic = false) => DeviceScene.Build(_port, _broadcastPort, isPublic ? 2 : 600);

        private Peer StartPeer(params string[] args) => _peer = new Peer(args.Concat(new[]
        {
            "--port", _port.ToString(), "--broadcast", _broadcastPort.ToString(),
            "--matchmaker", NetworkMatch.registryFolder, "--anchors", SimulatedDevice.CloudAnchorFolder
        }));

        /// <summary>Runs frames in real time, as a device does while the peer runs, until the condition holds.</summary>
        private static bool Until(Func<bool> condition, double seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) return false;
                DeviceScene.RunFrame();
            }
            return true;
        }

        [Fact]
        public void Jobs18And21_TheHostPlacesTheAnchorBothSyncAndWalkIntoTheCaveSharingMilestonesAndMusic()
        {
            var host = Build();
            host.Choose(host: true);
            // The host's clock is well ahead of the client's, which the shared music must not show.
            EngineHost.RunFrames(10, 1f);
            var peer = StartPeer("client");
            Assert.True(Until(() => host.LobbyPlayers == "2" && peer.Saw("lobby 2")), peer.Output);
            Assert.True(EngineHost.Get<Button>(host.Ui.MpHostLobbyState, "_startButton").interactable);

            // The host starts; both scan, the host places the portal where it looks and hosts its
            // anchor, the client resolves it, both bump, and both go to play.
            host.Ui.MpHostLobbyState.StartMultiplayerCameras();
            Assert.True(Until(() => host.UiState == "MPHostPlayspace"), peer.Output);
            host.Ui.MpHostPlayspace.OnPositionClicked();
            Assert.True(Until(() => host.Phase == nameof(OutsideCavePhase) && peer.Saw("phase OutsideCavePhase")), peer.Output);
            Assert.True(peer.Saw("ui MPClientScan2") && peer.Saw("ui MPClientSync") && peer.Saw("event allPlayersSynced"));
            Assert.True(peer.Saw("portal " + host.PortalPosition) && peer.Saw("ui PlayState"));
            Assert.Equal("PlayState", host.UiState);

            // The host shows the client's avatar on the cave platform, at the client's position.
            var remote = UnityEngine.Object.FindObjectsOfType<NetworkPlayer>().Single(p => !p.isLocalPlayer);
            Assert.Equal(host.Setup.CavePlatform.transform, EngineHost.Get<GameObject>(remote, "_remoteVisualize").transform.parent);
            var platform = host.Setup.CavePlatform.transform.position;
            Assert.True(Until(() => Vector3.Distance(EngineHost.Get<Vector3>(remote, "_syncedCavePosition"), Vector3.zero - platform) < 0.01f));

            // The host walks in; the first entry pulls the client in too.
            host.WalkThroughPortal();
            Assert.True(Until(() => host.Phase == nameof(InsideCavePhase) && peer.Saw("phase InsideCavePhase")), peer.Output);
            Assert.True(peer.Saw("event firstClientEnteredCave"));

            // A glyph unlocked on either device unlocks on both; the host unmutes the beam for all.
            peer.Send("unlock 1");
            Assert.True(Until(() => host.Glyphs[0].UnlockedCount == 1), peer.Output);
            host.Glyphs[1].UnlockGlyph();
            Assert.True(Until(() => peer.Saw("unlocks 1,1,0,0,0,0") && peer.Saw("unmuted Claps,BeamLoop")), peer.Output);

            // The client's mask gaze and Universe 1 request reach every device, once.
            var milestones = new List<string>();
            host.Event<GameEvent>("maskGazeCompleted").AddAction(host.Manager, _ => milestones.Add("mask"));
            host.Event<GameEvent>("requestUniverse1").AddAction(host.Manager, _ => milestones.Add("universe1"));
            peer.Send("mask");
            peer.Send("mask");
            peer.Send("universe1");
            Assert.True(Until(() => peer.Saw("event maskGazeCompleted") && peer.Saw("event requestUniverse1") && milestones.Count == 2), peer.Output);

            // The loops start at the host's time on both; the song the host schedules starts at its
            // time on both, within the synced clock's precision (a few frames).
            var hostPlays = new List<double>();
            host.Music.AddStartPlayListener(hostPlays.Add);
            host.Event<GameEvent>("startMusic").Raise(null);
            Assert.True(Until(() => hostPlays.Count == 1 && peer.Numbers("play ").Count == 2, 30), peer.Output);
            Assert.Equal(EngineHost.Get<double>(host.Music, "_startTime"), peer.Numbers("play ")[0], 6);
            Assert.InRange(peer.Numbers("play ")[1] - hostPlays[0], -0.5, 0.5);
            Assert.Equal(new[] { "mask", "universe1" }, milestones);
            Scene.NoExceptions();
            Assert.DoesNotContain("Exception:", peer.Output);
        }

        [Fact]
        public void Job19_APublicGameIsListedUnderASixDigitCodeThatAClientJoinsByAndUnlistedOnStart()
        {
            // Alone on the LAN, the host's lobby turns to hosting a public game.
            var host = Build(isPublic: true);
            host.Choose(host: true);
            var roomId = EngineHost.Get<TMPro.TMP_Text>(host.Ui.MpHostLobbyState, "_roomId");
            Assert.True(Until(() => host.Manager.ConnectionType == EvritroNetworkManager.NetworkConnectionType.Public
                && host.Manager.LocalHost && roomId.text == host.Manager.GetGameId()));
            var code = roomId.text;
            Assert.Matches("^[0-9]{6}$", code);

            var peer = StartPeer("client", "--code", code);
            Assert.True(Until(() => host.LobbyPlayers == "2" && peer.Saw("lobby 2") && peer.Saw("code " + code)), peer.Output);

            // Once the host starts, the game is no longer listed.
            host.Ui.MpHostLobbyState.StartMultiplayerCameras();
            int? listed = null;
            host.Manager.matchMaker.ListMatches(0, 10, code, false, 0, 0, (ok, info, matches) => listed = matches.Count);
            Assert.True(Until(() => listed != null));
            Assert.Equal(0, listed);
            Scene.NoExceptions();
        }

        [Fact]
        public void Job20_AClientFindsALanGameByItsCodeJoinsItAndIsToldWhenTheHostLeaves()
        {
            var peer = StartPeer("host");
            var client = Build();
            client.Choose(host: false);
            Assert.True(Until(() => peer.Value("code") != null && client.Manager.ActiveGameList.Any(g => g.gameId == peer.Value("code"))), peer.Output);
            var game = client.Manager.ActiveGameList.Single();
            Assert.Equal(IPAddress.Loopback.ToString(), game.ip);

            Assert.True(client.TapFirstGame());
            Assert.True(Until(() => client.UiState == "MPClientLobbyState" && client.LobbyPlayers == "2" && peer.Saw("players 2")), peer.Output);
            Assert.Equal(game.gameId, client.Manager.GetGameId());
            Assert.Equal(game.gameId, EngineHost.Get<TMPro.TMP_Text>(client.Ui.MpClientLobbyState, "_roomId").text);

            // The host leaves: the client is told, and its session is torn down.
            peer.Send("quit");
            Assert.True(Until(() => client.UiState == "MPNetworkDisconnectedState"), peer.Output);
            Assert.False(client.Manager.isNetworkActive);
            Assert.True(peer.Exited(5));
            EngineHost.RunFrames(1);
            Assert.False(client.Manager.LocalPlayer);
            Scene.NoExceptions();
        }

        [Fact]
        public void Job22_AClientLeavingTheHostWithFewerThanTwoPlayersDisconnectsTheHost()
        {
            var host = Build();
            host.Choose(host: true);
            var peer = StartPeer("client");
            Assert.True(Until(() => host.LobbyPlayers == "2"), peer.Output);
            host.Ui.MpHostLobbyState.StartMultiplayerCameras();
            Assert.True(Until(() => peer.Saw("ui MPClientScan1")), peer.Output);

            // The client leaves during the scan: the host is told, and its session is torn down.
            peer.Send("quit");
            Assert.True(Until(() => host.UiState == "MPNetworkDisconnectedState"), peer.Output);
            Assert.True(peer.Exited(5));
            EngineHost.RunFrames(1);
            Assert.False(host.Manager.isNetworkActive);
            Assert.False(UnityEngine.Networking.NetworkServer.active);
            Assert.False(host.Manager.LocalPlayer || host.Manager.LocalHost);
            Scene.NoExceptions();
        }

        [Fact]
        public void Job23_TheClientsAudioClockFollowsTheHosts()
        {
            var host = Build();
            host.Choose(host: true);
            // The host has been running a while longer than the client will have.
            EngineHost.RunFrames(10, 1f);
            var peer = StartPeer("client");
            Assert.True(Until(() => host.LobbyPlayers == "2"), peer.Output);

            // The host measures the client's clock every second and sends it the offset; the client's
            // synced clock, read three times a measurement apart, reads the host's time (within a few
            // frames, as one slow frame on either side may put one measurement out).
            host.Manager.StartMultiplayer();
            var latencies = new Func<int>(() => host.Manager.TimeSync ? EngineHost.Get<List<double>>(host.Manager.TimeSync, "_latencies").Count : 0);
            var differences = new List<double>();
            for (var reading = 1; reading <= 3; reading++)
            {
                var measured = latencies();
                Assert.True(Until(() => latencies() >= Math.Max(measured + 1, 5)), peer.Output);
                peer.Send("clock");
                Assert.True(Until(() => peer.Numbers("offset ").Count == reading), peer.Output);
                differences.Add(peer.Numbers("clock ")[reading - 1] - NetworkTimeManager.CurrentTime);
            }
            Assert.InRange(differences.OrderBy(d => d).ElementAt(1), -0.3, 0.3);
            Assert.True(peer.Numbers("offset ")[0] > 10);
            Scene.NoExceptions();
        }

        [Fact]
        public void Job24_TheNetworkLogSwitchFollowsTheLastManagersSetting()
        {
            var quiet = TestWorld.Build(() => new GameObject("Quiet").AddComponent<EvritroNetworkManager>().With("_showLog", false));
            Assert.False(NetworkLogging.Enabled);
            quiet.Reset();
            Assert.False(TestWorld.Logged("Log: [EvritroNetworkManager] Network successfully reset."));

            var verbose = TestWorld.Build(() => new GameObject("Verbose").AddComponent<EvritroNetworkManager>().With("_showLog", true));
            Assert.True(NetworkLogging.Enabled);
            verbose.Reset();
            Assert.True(TestWorld.Logged("Log: [EvritroNetworkManager] Network successfully reset."));
        }
    }

    /// <summary>The peer program in its own process: its output lines, and commands to its input.</summary>
    internal sealed class Peer : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public Peer(IEnumerable<string> args)
        {
            var start = new ProcessStartInfo(System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Evritro.Peer.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            _process.OutputDataReceived += (_, e) => { lock (_lines) if (e.Data != null) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
        }

        public string Output { get { lock (_lines) return string.Join("\n", _lines.Where(l => !l.StartsWith("Log: UI"))); } }

        public bool Saw(string line) { lock (_lines) return _lines.Contains(line); }

        /// <summary>The value of the last "name value" line, if any.</summary>
        public string Value(string name) { lock (_lines) return _lines.LastOrDefault(l => l.StartsWith(name + " "))?.Substring(name.Length + 1); }

        /// <summary>The numbers of the lines that start with the prefix, in order.</summary>
        public List<double> Numbers(string prefix)
        {
            lock (_lines) return _lines.Where(l => l.StartsWith(prefix)).Select(l => double.Parse(l.Substring(prefix.Length), System.Globalization.CultureInfo.InvariantCulture)).ToList();
        }

        public void Send(string command) => _process.StandardInput.WriteLine(command);

        public bool Exited(double seconds) => _process.WaitForExit(TimeSpan.FromSeconds(seconds));

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill(true);
            _process.Dispose();
        }
    }
}
