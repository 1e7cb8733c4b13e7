/*
 * Checks the cave music: the paired loop sources for each audio layer, their start at portal
 * placement, unmuting per glyph, the handover to the main song, the beat notifications and the
 * effects that react to them. Each test builds a CaveScene with music, advances engine and DSP
 * time through EngineHost and reads private fields by name. Placing the portal schedules the loops
 * and beats one second after the current network time, with beats 0.6 s apart. Raising StartMusic
 * fades the loops and later raises TrackStart, where beat counting starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritro.Audio;
using Evritro.Audio.Network;
using Evritro.GameElements.Solrivex;
using Evritro.GameEvents;
using Evritro.VisualEffects;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Evritro.Peer.SceneParts;
using static Evritro.Tests.Scene;

namespace Evritro.Tests
{
    /// <summary>Jobs 25 and 26: MusicManager's loops and song, BeatNotification and the beat effects.</summary>
    public class MusicTests
    {
        /// <summary>
        /// All four flags together mark the first beat of a phrase; the beat sequence expects it on
        /// beat 0 and again on beat 16.
        /// </summary>
        private const BeatType Strong = BeatType.Beat | BeatType.Bar | BeatType.HalfPhrase | BeatType.Phrase;
        private static readonly Pose PortalPose = new Pose(new Vector3(1, 0, 2), Quaternion.Euler(0, 90, 0));

        /// <summary>
        /// Reads the private loop array; the first test expects two sources per AudioLayer, in enum
        /// order, named "AudioSource_{layer} [index]".
        /// </summary>
        private static AudioSource[] Loops(CaveScene s) => EngineHost.Get<AudioSource[]>(s.Music, "_loopAudioSources");

        [Fact]
        public void TheLoopsStartAtThePortalUnmutePerGlyphAndHandOverToTheSong()
        {
            using var server = new ContentServer();
            // With a content URL the drum loop clip comes from a downloaded bundle, while the
            // BeamLoop clip is checked by its plain clip name.
            var s = new CaveScene(music: true, contentUrl: server.Url);
            s.LoadCave();
            s.LoadContent();
            Assert.Equal(Enum.GetValues<AudioLayer>().SelectMany(l => new[] { $"AudioSource_{l} [0]", $"AudioSource_{l} [1]" }), Loops(s).Select(l => l.name));
            // Before the portal is placed every loop is loaded but muted.
            Assert.All(Loops(s), l => Assert.True(l.mute));
            Assert.Equal("_drumsLoop bundle", s.Loop(AudioLayer.Drums, 1).clip.name);
            Assert.Equal("BeamLoop clip", s.Loop(AudioLayer.BeamLoop, 0).clip.name);
            Assert.Same(s.Outer.Portal.transform, s.Loop(AudioLayer.Claps, 0).transform.parent);

            // Loops are scheduled one second after placement, so the playback positions below are
            // measured from this instant.
            var start = NetworkTimeManager.CurrentTime + 1;
            s.PlacePortal(PortalPose);
            var claps = s.Loop(AudioLayer.Claps, 0);
            Assert.Equal(PortalPose.position, s.Music.transform.position);
            // Placement unmutes the Claps layer while Drums stays muted.
            Assert.False(claps.mute);
            Assert.True(s.Loop(AudioLayer.Drums, 0).mute);
            EngineHost.RunUntil(() => AudioSettings.dspTime >= start + 0.5);
            Assert.InRange(claps.time, 0.48f, 0.52f);
            // Sixteen beats of 0.6 s give a 9.6 s loop. Half a second into the second pass, source
            // [0] has stopped and source [1] is 0.5 s in, so the two sources of a layer take
            // turns.
            EngineHost.RunUntil(() => AudioSettings.dspTime >= start + 16 * 0.6 + 0.5);
            Assert.False(claps.isPlaying);
            Assert.InRange(s.Loop(AudioLayer.Claps, 1).time, 0.48f, 0.52f);

            var glyph = s.Glyphs[0];
            glyph.UnlockGlyph();
            // Unlocking the same glyph a second time must not throw; the final exception check
            // covers it.
            glyph.UnlockGlyph();
            var keys = s.Loop(AudioLayer.Keys, 1);
            var beam = s.Loop(AudioLayer.BeamLoop, 0);
            Assert.Equal(glyph.GlyphNode.position, keys.transform.position);
            Assert.Same(keys, glyph.AudioSource2);
            Assert.False(beam.mute);
            // One unlocked glyph sets the beam loop to 1/8 × 0.5 = 0.0625.
            Assert.Equal(1f / 8 * 0.5f, beam.volume);
            Assert.Equal(s.Cave.BeamRoot.position, beam.transform.position);
            // The keys layer does not unmute at once: it is still muted 3.9 s after the unlock and
            // audible by 4.1 s.
            EngineHost.RunSeconds(3.9f);
            Assert.True(keys.mute);
            EngineHost.RunSeconds(0.2f);
            Assert.False(keys.mute);

            CaveScene.DimensionSwitch.Raise(null, true);
            // Entering the cave switches the mixer to the inside snapshot, read back through the
            // snapshot's Current field.
            var inside = EngineHost.Get<AudioMixerSnapshot>(s.Music, "_insideCaveMix");
            Assert.Same(inside, EngineHost.Get<AudioMixerSnapshot>(inside, "Current"));

            var trackStarts = Count(Ev("TrackStart"));
            Ev("StartMusic").Raise(null);
            // 1.5 s after StartMusic the claps volume is near half, so the loops fade rather than
            // cut.
            EngineHost.RunSeconds(1.5f);
            Assert.InRange(claps.volume, 0.45f, 0.55f);
            Assert.True(EngineHost.RunUntil(() => trackStarts() == 1));
            var track = EngineHost.Get<AudioSource>(s.Music, "_trackAudioSource");
            Assert.Equal("_mainTrack bundle", track.clip.name);
            // The song starts from its beginning when TrackStart fires, and after that every loop
            // is stopped and silent.
            Assert.InRange(track.time, 0f, 0.05f);
            Assert.All(Loops(s), l => Assert.False(l.isPlaying));
            Assert.Equal(0f, claps.volume);
            NoExceptions();
        }

        [Fact]
        public void TheBeatEffectsReactToEachBeat()
        {
            var s = new CaveScene(music: true);
            LineRenderer pulse = null;
            LineRenderer[] lasers = null;
            ParticleSystem burst = null;
            EngineHost.Build(() =>
            {
                var fx = Go("Effects");
                Add<OnBeatGlobals>(fx);
                pulse = Add<LaserAudioPulse>(Go("Laser", fx)).GetComponentInChildren<LineRenderer>();
                lasers = new[] { Add<LineRenderer>(Go("A", fx)), Add<LineRenderer>(Go("B", fx)) };
                // Each LaserPattern gets one renderer through its private laser list, so pattern A
                // drives only A and pattern B only B.
                var patterns = lasers.Select(l => EngineHost.Set(new CaveBackgroundLasers.LaserPattern(), "_lasers", new[] { l })).ToArray();
                // Pulse start and end colours are both red, so a pulsing laser reads exactly red
                // and a dimmed one black.
                Add<CaveBackgroundLasers>(fx, ("_allLasers", lasers), ("_laserPatterns", patterns),
                    ("_laserDimmedColor", Color.black), ("_laserPulseColorStart", Color.red), ("_laserPulseColorEnd", Color.red));
                burst = Add<BeatEmission>(fx).GetComponentInChildren<ParticleSystem>();
            });
            var beats = 0;
            BeatNotification.AddListener(b => beats++);
            // Placing the portal is enough to start the beats; no content is loaded here.
            Ev<GameEventPose>("PortalPlaced").Raise(null, PortalPose);

            EngineHost.RunUntil(() => beats == 1);
            // One frame after the first beat the global beat multiplier is near its peak and the
            // pulse line is widened.
            EngineHost.RunFrames(1);
            Assert.InRange(Shader.GetGlobalFloat("_BeatMultiplierGlobal"), 0.8f, 1f);
            Assert.True(pulse.widthMultiplier > 2f);
            EngineHost.RunSeconds(0.3f);
            // 0.3 s after beat 1, B is lit, A is dimmed and the multiplier is back at zero. After
            // beat 2 the two swap, so they alternate beat by beat.
            Assert.Equal((Color.red, Color.black), (lasers[1].startColor, lasers[0].startColor));
            Assert.Equal(0f, Shader.GetGlobalFloat("_BeatMultiplierGlobal"));
            EngineHost.RunUntil(() => beats == 2);
            EngineHost.RunSeconds(0.3f);
            Assert.Equal((Color.red, Color.black), (lasers[0].startColor, lasers[1].startColor));

            // Holding Space makes BeatEmission emit particles within one frame.
            Input.SimulateKey(KeyCode.Space, true);
            EngineHost.RunFrames(1);
            Assert.True(burst.particleCount > 0);
            NoExceptions();
        }

        [Fact]
        public void BeatsCarryTheBarHalfPhraseAndPhraseFlagsAndRestartWithTheSong()
        {
            var s = new CaveScene(music: true);
            var beats = new List<(BeatType type, double time)>();
            // Each beat is stored with the synced network time at which it was raised.
            BeatNotification.AddListener(b => beats.Add((b, NetworkTimeManager.SyncedTime)));
            var start = NetworkTimeManager.CurrentTime + 1;
            Ev<GameEventPose>("PortalPlaced").Raise(null, PortalPose);

            EngineHost.RunUntil(() => beats.Count == 17);
            // Bars fall every four beats, a half phrase on beat 8 and a full phrase every 16: beat
            // 12 is a bar only, and beat 16 carries all flags again.
            Assert.Equal(new[] { Strong, BeatType.Beat, BeatType.Beat, BeatType.Beat, BeatType.Beat | BeatType.Bar },
                beats.Take(5).Select(b => b.type));
            Assert.Equal(BeatType.Beat | BeatType.Bar | BeatType.HalfPhrase, beats[8].type);
            Assert.Equal(BeatType.Beat | BeatType.Bar, beats[12].type);
            Assert.Equal(Strong, beats[16].type);
            // Beat i must arrive 0 to 20 ms after start + i × 0.6; beat 5, for example, is due at
            // start + 3.0.
            Assert.All(beats.Select((b, i) => b.time - (start + i * 0.6)), late => Assert.InRange(late, 0, 0.02));

            var songBeat = 0;
            // Records the index of the last beat raised when the song starts, so the checks below
            // look at the song's own beats.
            Ev("TrackStart").AddAction(s.Music, sender => songBeat = beats.Count - 1);
            // The song is expected three seconds after StartMusic.
            var songStart = NetworkTimeManager.CurrentTime + 3;
            Ev("StartMusic").Raise(null);
            EngineHost.RunUntil(() => songBeat > 0 && beats.Count == songBeat + 5);
            // Counting starts over with the song: its first beat is a full phrase again and its
            // fifth a bar, and the first lands within 50 ms of the expected start.
            Assert.Equal(Strong, beats[songBeat].type);
            Assert.Equal(BeatType.Beat | BeatType.Bar, beats[songBeat + 4].type);
            Assert.InRange(beats[songBeat].time - songStart, 0, 0.05);
        }
    }
}
