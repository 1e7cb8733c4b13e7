/*
 * Drives the UI state machine through its button handlers and the events its states listen to,
 * then checks which state is current and which panels are shown or hidden. The Screens helpers
 * build the machine with its content, network and analytics parts, switch states directly and read
 * private fields by name. Network tests start hosting or joining through the network manager and
 * wait, with bounds, for its state to change. Sharing and analytics are checked through the engine
 * host's log lines, and the constructor resets the shared test world before each test.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evritro.GameEvents;
using Evritro.Networking;
using Evritro.UI;
using Evritro.UI.States;
using Firebase;
using RenderHeads.Media.AVProVideo;
using Temple.GameEvents;
using Temple.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using VelviBex.UI;
using Xunit;
using static Evritro.Tests.Screens;

namespace Evritro.Tests
{
    /// <summary>Jobs 4 to 10: the screens, driven by their button handlers and events.</summary>
    public class ScreenTests
    {
        public ScreenTests() => TestWorld.Reset();

        /// <summary>The screens, with multiplayer and host chosen from the mode choice.</summary>
        private static Screens BuildAndHost()
        {
            // Hosting needs the mode choice as the current state; the multiplayer handler selects
            // a private connection and the host handler opens the host lobby.
            var s = Build();
            s.Go(s.Machine.SingleOrMultiState);
            Press(s.Machine.SingleOrMultiState.MultiplayerMode);
            Press(s.Machine.MpHostOrJoinState.HostMode);
            return s;
        }

        [Fact]
        public void TheStateMachineShowsOneStateWithTapSoundOverlayAndScanWarning()
        {
            var s = Build();
            var m = s.Machine;
            var warnings = 0;
            // Counts the scan warnings raised by the machine.
            Field<GameEvent>(m, "_scanWarningEvent").AddAction(m, _ => warnings++);

            s.Go(m.SingleOrMultiState);
            Assert.True(s.Is(m.SingleOrMultiState) && Shown(Field<CanvasGroup>(m.SingleOrMultiState, "_rootCanvas")));
            // Entering a state shows its root canvas and deactivates the previous state's canvas.
            s.Go(m.MpHostScan);
            Assert.True(s.Is(m.MpHostScan) && Shown(Field<CanvasGroup>(m.MpHostScan, "_rootCanvas")));
            Assert.False(Field<GameObject>(m.SingleOrMultiState, "_rootCanvas").activeSelf);

            // Any UITapSound press plays the machine's shared UI audio source.
            new GameObject("Button").AddComponent<UITapSound>().OnPointerDown(null);
            Assert.True(Field<AudioSource>(m, "_uiAudioSource").isPlaying);
            // The connecting overlay fades in within 0.3 s and is deactivated again 0.3 s after
            // SetConnecting(false).
            m.SetConnecting(true);
            EngineHost.RunSeconds(0.3f);
            Assert.True(Shown(Field<HidableElement>(m, "_connectingOverlay")));
            m.SetConnecting(false);
            EngineHost.RunSeconds(0.3f);
            Assert.False(Field<GameObject>(m, "_connectingOverlay").activeSelf);

            // The scan warning comes 20 s after the scan screen is entered, unless the screen is left first.
            EngineHost.RunSeconds(20f);
            // Twenty seconds on the scan screen give exactly one warning.
            Assert.Equal(1, warnings);
            s.Go(m.SingleOrMultiState);
            s.Go(m.MpHostScan);
            EngineHost.RunSeconds(10f);
            s.Go(m.SingleOrMultiState);
            EngineHost.RunSeconds(15f);
            Assert.Equal(1, warnings);
            // No error lines are logged along the way.
            Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("Error:"));
            Scene.NoExceptions();
        }

        [Fact]
        public void TheIntroPlaysAsksForTheCameraAndWaitsForTheDownload()
        {
            using var server = new ContentServer();
            // The camera is not yet authorised, so the intro must ask for it after the video.
            Application.userAuthorizationGranted = false;
            var s = Build(server.Url);
            var m = s.Machine;
            var intro = m.IntroSequenceState;
            var label = s.Add<LoadingLabel>();
            // The label listens to the same downloading event as the content loader.
            EngineHost.Set(label, "_onDownloading", Field<GameEventBool>(s.Content, "_onDownloading"));
            var finished = 0;
            Field<GameEvent>(intro, "_introSequenceFinished").AddAction(m, _ => finished++);
            var video = Field<MediaPlayer>(intro, "_videoPlayer");
            var permission = Field<Button>(intro, "_permissionButton");

            // The intro video plays within five frames, with the permission and skip buttons
            // hidden.
            EngineHost.RunFrames(5);
            Assert.True(video.Control.IsPlaying());
            Assert.False(permission.gameObject.activeSelf || Field<GameObject>(intro, "_skipButton").activeSelf);
            // By 5.2 s the video has ended and the permission button appears with its first
            // prompt.
            EngineHost.RunSeconds(5.2f);
            Assert.False(video.Control.IsPlaying());
            Assert.True(permission.gameObject.activeSelf);
            Assert.Equal("TAP TO CONTINUE", Text(intro, "_permissionText"));

            // Denied, the button stays up and asks again; granted, the intro ends.
            Application.userGrantsRequests = false;
            // A refusal keeps the intro current and changes the prompt to the camera request.
            Press(() => permission.OnPointerClick(null));
            Assert.True(s.Is(intro) && permission.gameObject.activeSelf);
            Assert.Equal("CAMERA PERMISSION", Text(intro, "_permissionText"));
            Application.userGrantsRequests = true;
            Press(() => permission.OnPointerClick(null));
            // A grant raises the intro-finished event once and moves to the download wait, whose
            // texts say loading.
            Assert.True(Application.userAuthorizationGranted);
            Assert.Equal(1, finished);
            Assert.True(s.Is(m.WaitForDownload));
            Assert.Equal("LOADING ASSETS", Text(m.WaitForDownload, "_statusText"));
            Assert.Equal("Loading", Text(label, "_label"));
            // While bundles download, the status text and the label switch to their downloading
            // wording. When the download ends, the machine moves on to the mode choice and the
            // label returns to Loading.
            s.Content.LoadBundlesAsync();
            Assert.True(EngineHost.RunUntil(() => s.Content.GetStatus().Downloading, 600));
            EngineHost.RunFrames(1);
            Assert.Equal("UPDATING CONTENT ASSETS.\nTHIS MIGHT TAKE A WHILE", Text(m.WaitForDownload, "_statusText"));
            Assert.Equal("Downloading", Text(label, "_label"));
            Assert.True(EngineHost.RunUntil(() => s.Is(m.SingleOrMultiState), 600));
            Assert.Equal("Loading", Text(label, "_label"));
            Scene.NoExceptions();
        }

        [Fact]
        public void TheModeChoiceLeadsToSingleOrMultiplayerPublicOrPrivateHostOrJoin()
        {
            var s = Build();
            var m = s.Machine;
            s.Go(m.SingleOrMultiState);

            Press(m.SingleOrMultiState.SinglePlayerMode);
            Assert.True(s.Is(m.ScanState));
            Press(m.ScanState.GoBack);
            // Multiplayer from the mode choice selects a private connection. The public-or-private
            // choice below selects public instead, and joining then opens the public join menu.
            Press(m.SingleOrMultiState.MultiplayerMode);
            Assert.True(s.Is(m.MpHostOrJoinState));
            Assert.Equal(EvritroNetworkManager.NetworkConnectionType.Private, s.Network.ConnectionType);
            Press(m.MpHostOrJoinState.JoinMode);
            Assert.True(s.Is(m.MpJoinPrivateMenuState));
            Press(m.MpJoinPrivateMenuState.GoBack);
            Press(m.MpHostOrJoinState.HostMode);
            Assert.True(s.Is(m.MpHostLobbyState));
            Press(m.MpHostLobbyState.GoBack);

            s.Go(m.MPPublicOrPrivateState);
            Press(m.MPPublicOrPrivateState.PublicMode);
            Assert.True(s.Is(m.MpHostOrJoinState));
            Assert.Equal(EvritroNetworkManager.NetworkConnectionType.Public, s.Network.ConnectionType);
            Press(m.MpHostOrJoinState.JoinMode);
            Assert.True(s.Is(m.MpJoinPublicMenuState));
            // The second token of each analytics line is the event name; the six selections must
            // be logged in the order they were made.
            Assert.Equal(new[] { "SINGLE_PLAYER_SELECTED", "MULTIPLE_PLAYER_SELECTED", "MP_JOIN_SELECTED", "MP_HOST_SELECTED", "MP_PUBLIC_SELECTED", "MP_JOIN_SELECTED" },
                EngineHost.LogLines.Where(l => l.StartsWith("Analytics: ")).Select(l => l.Split(' ')[1]));
            Scene.NoExceptions();
        }

        [Fact]
        public void TheSinglePlayerScreensFollowTheScanThePlacementAndThePlay()
        {
            var s = Build();
            var m = s.Machine;
            var starts = new List<MultiplayerState>();
            Field<GameEventMultiPlayerState>(m.ScanState, "_onboardingStart").AddAction(m, (_, state) => starts.Add(state));
            // With Point(false) the scan screen shows its point-down panel; Point(true) swaps it
            // for the scan panel.
            s.Point(false);
            s.Go(m.SingleOrMultiState);

            Press(m.SingleOrMultiState.SinglePlayerMode);
            // Choosing single player raises the onboarding start once, with SinglePlayer.
            Assert.Equal(new[] { MultiplayerState.SinglePlayer }, starts);
            Assert.True(Shown(Field<HidableElement>(m.ScanState, "_info")) && Shown(Field<HidableElement>(m.ScanState, "_pointDownPanel")));
            s.Point(true);
            EngineHost.RunSeconds(0.3f);
            Assert.True(Shown(Field<HidableElement>(m.ScanState, "_scanPanel")));
            Assert.False(Field<GameObject>(m.ScanState, "_pointDownPanel").activeSelf);

            // The scan's next-state event moves to placement. A placed pose then moves to play,
            // with the enter-portal panel and the reposition button shown.
            Press(() => Field<GameEvent>(m.ScanState, "_onNextState").Raise(null));
            Assert.True(s.Is(m.PlayspaceState) && Shown(Field<HidableElement>(m.PlayspaceState, "_positionPanel")));
            Press(() => Field<GameEventPose>(m.PlayspaceState, "_onNextState").Raise(null, Pose.identity));
            Assert.True(s.Is(m.PlayState) && Shown(Field<HidableElement>(m.PlayState, "_enterPortalPanel")));
            Assert.True(Field<GameObject>(m.PlayState, "_repositionButton").activeSelf);

            // The dimension switch phase hides the enter-portal panel.
            Press(() => Field<GameEventBool>(m.PlayState, "_onswitchDimensionPhase").Raise(null, true));
            Assert.False(Field<GameObject>(m.PlayState, "_enterPortalPanel").activeSelf);
            Field<GameEvent>(m.PlayState, "_onCaveEntered").Raise(null);
            // After the cave is entered, the find-glyph panel stays hidden for 9.5 s and is shown
            // by 10.1 s.
            EngineHost.RunSeconds(9.5f);
            Assert.False(Field<GameObject>(m.PlayState, "_findGlyphPanel").activeSelf);
            EngineHost.RunSeconds(0.6f);
            Assert.True(Shown(Field<HidableElement>(m.PlayState, "_findGlyphPanel")));
            Assert.False(Field<GameObject>(m.PlayState, "_infoButton").activeSelf);
            // A glyph unlock, even with a null payload, hides the find-glyph panel and brings up
            // the info button.
            Press(() => Field<GameEventGlyphSetup>(m.PlayState, "_onGlyphyUnlocked").Raise(null, null));
            Assert.False(Field<GameObject>(m.PlayState, "_findGlyphPanel").activeSelf);
            Assert.True(Field<GameObject>(m.PlayState, "_infoButton").activeSelf);

            // ShowMenu shows the menu's pre-menu group; the end state shows its root canvas.
            Press(m.PlayState.ShowMenu);
            Assert.True(Shown(Field<CanvasGroup>(Field<MenuScreen>(m.PlayState, "_menu"), "_preMenu")));
            s.Go(m.EndState);
            Assert.True(Shown(Field<CanvasGroup>(m.EndState, "_rootCanvas")));
            Scene.NoExceptions();
        }

        [Fact]
        public void TheHostAndClientScreensLeadFromTheLobbyThroughScanAndSyncToPlay()
        {
            var s = BuildAndHost();
            var m = s.Machine;
            var lobby = m.MpHostLobbyState;
            // The lobby starts on its startup panel until the host's player object exists.
            Assert.True(Shown(Field<HidableElement>(lobby, "_startupPanel")));

            Assert.True(EngineHost.RunUntil(() => s.Network.LocalHost != null, 300));
            // The host's player object keeps the count; two players: the host and one client.
            s.Network.LocalHost.PlayersCount = 2;
            EngineHost.RunSeconds(0.3f);
            Assert.True(Shown(Field<HidableElement>(lobby, "_playersPanel")));
            // The room code is four digits and equals the network's game id.
            Assert.Matches("^[0-9]{4}$", Text(lobby, "_roomId"));
            Assert.Equal(s.Network.GetGameId(), Text(lobby, "_roomId"));
            Assert.Equal("2", Text(lobby, "_playerText"));
            // With two players the wait-for-others notice is hidden.
            Assert.False(Field<GameObject>(lobby, "_waitForOthers").activeSelf);

            // Starting moves to the host scan and stops the discovery broadcast.
            Press(lobby.StartMultiplayerCameras);
            Assert.True(s.Is(m.MpHostScan));
            Assert.False(s.Network.GetComponent<EvritroNetworkDiscovery>().running);
            s.Point(true);
            EngineHost.RunSeconds(3f);
            Assert.True(Shown(Field<HidableElement>(m.MpHostScan, "_scanPanel")));
            Press(() => Field<GameEvent>(m.MpHostScan, "_onNextState").Raise(null));
            Assert.True(s.Is(m.MpHostPlayspace) && Shown(Field<HidableElement>(m.MpHostPlayspace, "_tapToPlaceText")));
            var placed = 0;
            Field<GameEvent>(m.MpHostPlayspace, "_raisePositionClicked").AddAction(m, _ => placed++);
            // Placement raises the position-clicked event once and moves to the first sync screen.
            Press(m.MpHostPlayspace.OnPositionClicked);
            Assert.Equal(1, placed);
            Assert.True(s.Is(m.MpHostSync1) && Shown(Field<HidableElement>(m.MpHostSync1, "_serverAccessPanel")));
            // In the anchor flow, sync 1's next event shows the look-at-cube panel of sync 2. An
            // active anchor swaps it for hold-still, and a synced anchor reaches play.
            Press(() => Field<GameEventBool>(m.MpHostSync1, "_onNextState").Raise(null, true));
            Assert.True(s.Is(m.MpHostSync2) && Shown(Field<HidableElement>(m.MpHostSync2, "_lookAtCubePanel")));
            Press(() => Field<GameEvent>(m.MpHostSync2, "_onCloudAnchorActive").Raise(null));
            Assert.True(Shown(Field<HidableElement>(m.MpHostSync2, "_holdStillPanel")));
            Press(() => Field<GameEvent>(m.MpHostSync2, "_onCloudAnchorSynced").Raise(null));
            Assert.True(s.Is(m.PlayState));

            // A client: the host's scan phase brings it to its scan screens.
            s.Go(m.MpClientScan1);
            Assert.True(Shown(Field<HidableElement>(m.MpClientScan1, "_scanPanel")));
            Press(() => Field<GameEvent>(m.MpClientScan1, "_onNextState").Raise(null));
            Assert.True(s.Is(m.MpClientScan2) && Shown(Field<HidableElement>(m.MpClientScan2, "_scanPanel")));
            Press(() => Field<GameEventBool>(m.MpClientScan2, "_onNextState").Raise(null, true));
            Assert.True(s.Is(m.MpClientSync) && Shown(Field<HidableElement>(m.MpClientSync, "_syncPanel")));
            Press(() => Field<GameEvent>(m.MpClientSync, "_onNextState").Raise(null));
            Assert.True(s.Is(m.PlayState));
            Scene.NoExceptions();
        }

        [Fact]
        public void SharingSendsTheLinkAndAnalyticsLogsEventsAndArPlayTime()
        {
            var s = Build();
            var share = s.Machine.Sharing.GetComponent<ShareUtils>();
            share.subject = "Evritro";
            share.ShareMessage = "Play Evritro";
            share.url = "https://evritro.example/";

            // Share sends an Android activity whose extra text is the message, a newline and the
            // URL.
            share.Share();
            EngineHost.RunFrames(1);
            Assert.Contains(EngineHost.LogLines, l => l.StartsWith("Android: startActivity") && l.Contains("EXTRA_TEXT=Play Evritro\nhttps://evritro.example/"));
            // The share also logs a SHARE_PRESSED event carrying the event time and the phone
            // language.
            Assert.Contains(EngineHost.LogLines, l => l.StartsWith("Analytics: SHARE_PRESSED Time_of_event=") && l.EndsWith("Telephone_Language=English"));

            s.Analytics.StartARTimer();
            EngineHost.RunSeconds(30f);
            // The time spent is read after "Time_Spent=", whose 11 characters are skipped, and
            // must round to 30.0 s at one decimal place.
            s.Analytics.StopARTimerAndSendEvent();
            var spent = EngineHost.LogLines.Single(l => l.StartsWith("Analytics: TIMESPENT_IN_AR"));
            Assert.Equal(30, double.Parse(spent.Substring(spent.IndexOf("Time_Spent=") + 11), CultureInfo.InvariantCulture), 1);
            // A second stop without a running timer only logs a warning.
            s.Analytics.StopARTimerAndSendEvent();
            Assert.True(TestWorld.Logged("Warning: AR play timer not active. Skipping Firebase events"));
        }

        [Fact]
        public void AnalyticsEventsReachOnlyTheLogUntilFirebaseIsReady()
        {
            // With Firebase dependencies unavailable, events are noted in the plain log and no
            // analytics line is written.
            FirebaseApp.DependencyStatusOnDevice = DependencyStatus.UnavailableOther;
            var s = Build();
            s.Machine.Sharing.GetComponent<ShareUtils>().Share();
            EngineHost.RunFrames(1);
            s.Analytics.StartARTimer();
            s.Analytics.StopARTimerAndSendEvent();
            Assert.True(TestWorld.Logged("Log: Tried to Log an Event :SHARE_PRESSED"));
            Assert.True(TestWorld.Logged("Log: Tried to Log an Event :TIMESPENT_IN_AR"));
            Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("Analytics: "));
        }

        [Fact]
        public void ATransitionRequestedDuringAnotherIsDropped()
        {
            var s = Build();
            var m = s.Machine;
            s.Go(m.SingleOrMultiState);
            // A listener of the onboarding start, raised inside the scan screen's EnterState, asks for another screen.
            Field<GameEventMultiPlayerState>(m.ScanState, "_onboardingStart").AddAction(m, (_, __) => m.TransitionToState(m.PlayState));

            // The request made inside the scan screen's entry is dropped: the scan state stays
            // current and the play canvas never activates.
            Press(m.SingleOrMultiState.SinglePlayerMode);
            Assert.True(s.Is(m.ScanState));
            Assert.False(Field<GameObject>(m.PlayState, "_rootCanvas").activeSelf);
        }

        [Fact]
        public void AScreenEnteredAgainWhileItsHideRunsStaysShown()
        {
            var s = Build();
            var m = s.Machine;
            s.Go(m.SingleOrMultiState);

            // Called without Press, so the scan screen's entry and the mode choice's hide are
            // still animating when GoBack comes 0.1 s later.
            m.SingleOrMultiState.SinglePlayerMode();
            EngineHost.RunSeconds(0.1f);
            Press(m.ScanState.GoBack);
            // The mode choice, re-entered mid-hide, ends shown and at its rest position.
            Assert.True(s.Is(m.SingleOrMultiState) && Shown(Field<CanvasGroup>(m.SingleOrMultiState, "_rootCanvas")));
            Assert.Equal(Vector2.zero, ((RectTransform)Field<CanvasGroup>(m.SingleOrMultiState, "_rootCanvas").transform).anchoredPosition);
        }

        [Fact]
        public void TheErrorStateKeepsItsFirstMessageAndTryAgainReloads()
        {
            var loads = 0;
            EngineHost.RegisterScene("Main", () => loads++);
            var s = Build();
            var m = s.Machine;
            var error = Field<ErrorState>(m, "_errorState");

            // A second error while the error state is showing keeps the first message.
            Press(() => m.SetErrorState("Could not host the anchor"));
            Press(() => m.SetErrorState("Second error"));
            Assert.True(s.Is(error));
            Assert.Equal("Could not host the anchor", Text(error, "_errorMessage"));
            // Try again reloads the Main scene, counted by its registered builder.
            error.TryAgain();
            Assert.True(EngineHost.RunUntil(() => loads == 1, 60));
        }

        [Fact]
        public void TheIntroPlaysOncePerRun()
        {
            var s = Build();
            var m = s.Machine;
            var video = Field<MediaPlayer>(m.IntroSequenceState, "_videoPlayer");
            EngineHost.RunFrames(5);
            Assert.True(video.Control.IsPlaying());
            // Skipping stops the video and moves to the download wait.
            Press(() => Field<Button>(m.IntroSequenceState, "_skipButton").OnPointerClick(null));
            Assert.True(s.Is(m.WaitForDownload));
            Assert.False(video.Control.IsPlaying());

            // Starting onboarding again enters the intro, which within two frames moves on without
            // replaying the video or showing skip.
            m.StartOnboarding();
            Assert.True(s.Is(m.IntroSequenceState));
            EngineHost.RunFrames(2);
            Assert.True(s.Is(m.WaitForDownload));
            Assert.False(video.Control.IsPlaying() || Field<GameObject>(m.IntroSequenceState, "_skipButton").activeSelf);
        }

        [Fact]
        public void AnInvalidPublicCodeUnlocksTheKeypad()
        {
            var s = Build();
            var m = s.Machine;
            s.Go(m.MPPublicOrPrivateState);
            Press(m.MPPublicOrPrivateState.PublicMode);
            Press(m.MpHostOrJoinState.JoinMode);
            var panel = Field<GameCodePanel>(m.MpJoinPublicMenuState, "_gameCodePanel");
            var keys = Field<Button[]>(panel, "_digitKeys");

            // Keys are indexed by digit. Six digits make a full code, which locks every key while
            // the join runs.
            foreach (var digit in "123456") keys[digit - '0'].OnPointerClick(null);
            Assert.Equal("123456", Text(panel, "_codeText"));
            Assert.All(keys, key => Assert.False(key.interactable));
            // The failed public join unlocks the keys, clears the code, shows the incorrect-room
            // message and logs the missing match.
            Assert.True(EngineHost.RunUntil(() => keys[0].interactable, 300));
            EngineHost.RunSeconds(0.3f);
            Assert.Equal("", Text(panel, "_codeText"));
            Assert.True(Shown(Field<HidableElement>(m.MpJoinPublicMenuState, "_incorrectRoomMessage")));
            Assert.True(TestWorld.Logged("Error: [EvritroNetworkManager] JoinPublicGame Could not find match 123456."));

            // Typing a new digit starts a fresh code and hides the message.
            Press(() => keys[7].OnPointerClick(null));
            Assert.Equal("7", Text(panel, "_codeText"));
            Assert.False(Field<GameObject>(m.MpJoinPublicMenuState, "_incorrectRoomMessage").activeSelf);
        }

        [Fact]
        public void TheHostLobbyEnablesStartForTwoToFourPlayers()
        {
            var s = BuildAndHost();
            var m = s.Machine;
            Assert.True(EngineHost.RunUntil(() => s.Network.LocalHost != null, 300));
            var start = Field<Button>(m.MpHostLobbyState, "_startButton");

            // For 1 to 5 players, start is enabled only for 2 to 4, the wait notice only at 1 and
            // the maximum notice only at 5.
            for (var players = 1; players <= 5; players++)
            {
                s.Network.LocalHost.PlayersCount = players;
                EngineHost.RunSeconds(0.3f);
                Assert.Equal(players >= 2 && players <= 4, start.interactable);
                Assert.Equal(players == 1, Field<GameObject>(m.MpHostLobbyState, "_waitForOthers").activeSelf);
                Assert.Equal(players == 5, Field<GameObject>(m.MpHostLobbyState, "_maxPlayersMessage").activeSelf);
            }
        }

        [Fact]
        public void BackButtonsResetTheNetworkAndReturn()
        {
            var s = BuildAndHost();
            var m = s.Machine;
            // Leaving the lobby stops both the server and the network manager.
            Assert.True(EngineHost.RunUntil(() => NetworkServer.active, 300));
            Press(m.MpHostLobbyState.GoBack);
            Assert.True(s.Is(m.MpHostOrJoinState));
            Assert.False(NetworkServer.active || s.Network.isNetworkActive);

            var som = m.SingleOrMultiState;
            // Each state is paired with where its GoBack leads: most return to the mode choice,
            // the join menus to host-or-join, and the client lobby to the private join menu.
            var backs = new (UIState from, UIState to)[]
            {
                (m.ScanState, som), (m.PlayspaceState, som), (m.MPPublicOrPrivateState, som), (m.MpHostOrJoinState, som),
                (m.MpJoinPrivateMenuState, m.MpHostOrJoinState), (m.MpJoinPublicMenuState, m.MpHostOrJoinState),
                (m.MpClientLobbyState, m.MpJoinPrivateMenuState), (m.MpHostScan, som), (m.MpHostPlayspace, som),
                (m.MpHostSync1, som), (m.MpHostSync2, som), (m.MpClientScan1, som), (m.MpClientScan2, som), (m.MpClientSync, som),
            };
            foreach (var (from, to) in backs)
            {
                s.Go(from);
                // The overlay is turned on first, so the check below shows that going back clears
                // it.
                m.SetConnecting(true);
                // GoBack is found by name on the state's runtime type and called with no
                // arguments, so each listed state needs a public parameterless GoBack.
                Press(() => from.GetType().GetMethod("GoBack").Invoke(from, null));
                Assert.True(s.Is(to), from.name);
                // The network reset hides the connecting overlay.
                Assert.False(Field<GameObject>(m, "_connectingOverlay").activeSelf, from.name);
            }
            Scene.NoExceptions();
        }
        [Fact]
        public void ALanGameIsListedAndAFailedJoinShowsTheDisconnectedScreen()
        {
            var loads = 0;
            EngineHost.RegisterScene("Main", () => loads++);
            var s = Build();
            var m = s.Machine;
            s.Go(m.SingleOrMultiState);
            Press(m.SingleOrMultiState.MultiplayerMode);
            Press(m.MpHostOrJoinState.JoinMode);
            // A host on the LAN broadcasts its code; nothing listens at its game port.
            var lan = new GameObject("LanHost").AddComponent<NetworkDiscovery>();
            // The LAN host uses the game's own discovery port so the join menu hears it.
            lan.broadcastPort = s.Network.GetComponent<EvritroNetworkDiscovery>().broadcastPort;
            // The broadcast data is the game code that the listed slot shows.
            lan.broadcastData = "4321";
            Assert.True(lan.Initialize() && lan.StartAsServer());

            MultiplayerGameSlot slot = null;
            Assert.True(EngineHost.RunUntil(() => (slot = Object.FindObjectOfType<MultiplayerGameSlot>()) != null, 600));
            Assert.Equal("4321", Text(slot, "_gameIdText"));
            EngineHost.RunSeconds(0.3f);
            // Once a game is listed, the join menu's _nullState element is hidden.
            Assert.False(Field<GameObject>(m.MpJoinPrivateMenuState, "_nullState").activeSelf);
            // Clicking the slot tries to join; with nothing listening, it ends on the disconnected
            // screen with the network off.
            slot.OnPointerClick(null);
            Assert.True(EngineHost.RunUntil(() => s.Is(m.MPNetworkDisconnectedState), 600));
            Assert.False(s.Network.isNetworkActive);
            // The join gives up after its timeout.
            EngineHost.RunSeconds(31);
            // Giving up also clears the stored join coroutine.
            Assert.Null(EngineHost.Get<Coroutine>(s.Network, "_joinGameRoutine"));
            // Try again reloads Main.
            m.MPNetworkDisconnectedState.TryAgain();
            Assert.True(EngineHost.RunUntil(() => loads == 1, 60));
        }

        [Fact]
        public void LosingTheLocalNetworkShowsTheNoNetworkScreen()
        {
            var s = BuildAndHost();
            var m = s.Machine;
            Assert.True(EngineHost.RunUntil(() => NetworkServer.active, 300));

            // Switching to carrier data counts as losing the local network. Within 0.3 s the
            // no-network screen shows and the server stops, and try again returns to host-or-join.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            EngineHost.RunSeconds(0.3f);
            Assert.True(s.Is(m.MpNoNetworkState));
            Assert.False(NetworkServer.active);
            Press(m.MpNoNetworkState.TryAgain);
            Assert.True(s.Is(m.MpHostOrJoinState));
        }
    }
}
