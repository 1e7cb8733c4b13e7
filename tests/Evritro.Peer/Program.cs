// The other device of the multiplayer tests: builds a device's main scene, plays one role (host or
// client, private or public), runs frames with a short sleep (DeviceScene.RunFrame), does what the
// test writes to its input (one command a line), and prints what happens, one "<what> <value>" line
// a change.
// Usage: Evritro.Peer host|client --port N --broadcast N --matchmaker DIR --anchors DIR
//        [--public] [--code CODE (a client joins this public game)] [--seconds S (then it gives up)]
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Evritro.Audio.Network;
using Evritro.Peer;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.Networking.Match;

string Arg(string name, string fallback = null)
{
    var i = Array.IndexOf(args, "--" + name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var isHost = args[0] == "host";
var code = Arg("code");
NetworkMatch.registryFolder = Arg("matchmaker", NetworkMatch.registryFolder);
SimulatedDevice.CloudAnchorFolder = Arg("anchors", SimulatedDevice.CloudAnchorFolder);
// A public player finds no one on the LAN for a while, and the screens turn to public play.
var device = DeviceScene.Build(int.Parse(Arg("port")), int.Parse(Arg("broadcast")), args.Contains("--public") || code != null ? 2 : 600);
var deadline = DateTime.UtcNow.AddSeconds(double.Parse(Arg("seconds", "60"), CultureInfo.InvariantCulture));
void Print(string line) => Console.WriteLine(line);

device.Choose(isHost);

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Add(line);
    commands.Add("quit");
}) { IsBackground = true }.Start();

var owner = device.Manager;
foreach (var name in new[] { "allPlayersSynced", "playerEnteredCave", "maskGazeCompleted", "requestUniverse1" })
    device.Event<GameEvent>(name).AddAction(owner, _ => Print("event " + name));
device.Event<GameEventInt>("firstClientEnteredCave").AddAction(owner, (_, id) => Print("event firstClientEnteredCave"));
device.Music.AddStartPlayListener(time => Print("play " + time.ToString("R", CultureInfo.InvariantCulture)));
var watches = new (string name, Func<string> value)[]
{
    ("ui", () => device.UiState),
    ("phase", () => device.Phase),
    ("code", () => owner.LocalHost ? owner.GetGameId() : null),
    ("players", () => owner.LocalHost ? owner.LocalHost.PlayersCount.ToString() : null),
    ("lobby", () => device.LobbyPlayers),
    ("portal", () => device.PortalPosition),
    ("games", () => string.Join(",", owner.ActiveGameList.Select(g => g.gameId))),
    ("unmuted", () => device.UnmutedLayers),
    ("unlocks", () => string.Join(",", device.Glyphs.Select(g => g.UnlockedCount))),
};
var shown = new string[watches.Length];
var joining = false;

while (DateTime.UtcNow < deadline)
{
    while (commands.TryTake(out var command))
    {
        var words = command.Split(' ');
        switch (words[0])
        {
            case "quit":
                owner.Reset();
                EngineHost.RunFrames(2);
                return 0;
            case "unlock":
                device.Glyphs[int.Parse(words[1]) - 1].UnlockGlyph();
                break;
            case "mask":
                owner.LocalPlayer.CallCmdMaskGazeCompleted();
                break;
            case "universe1":
                owner.LocalPlayer.CallCmdRequestTransitionToUniverse1();
                break;
            case "clock":
                Print("clock " + NetworkTimeManager.SyncedTime.ToString("R", CultureInfo.InvariantCulture));
                Print("offset " + NetworkTimeManager.ServerTimeOffset.ToString("R", CultureInfo.InvariantCulture));
                break;
        }
    }

    DeviceScene.RunFrame();
    // A client taps the first game its join list shows, or types its code on the public join screen.
    if (!isHost && !joining && code == null && device.UiState == "MPJoinPrivateMenuState") joining = device.TapFirstGame();
    if (!joining && code != null && device.UiState == "MPJoinPublicMenuState")
    {
        device.Type(code);
        joining = true;
    }
    for (var i = 0; i < watches.Length; i++)
    {
        var value = watches[i].value();
        if (value == null || value == shown[i]) continue;
        shown[i] = value;
        Print(watches[i].name + " " + value);
    }
}

Print("timeout");
return 2;
