/*
 * Runs the cave built by CaveScene through its portal, torch, glyph, scribble and figure sequences
 * and checks state at set times. Each test builds a new CaveScene, loads the cave, places the
 * portal, then raises events or sends trigger messages and advances EngineHost by seconds. The
 * waits match timings wired in CaveScene or in the tests' own setups, such as the two second
 * glitch, the one second painting delay and the twenty second restore wait, so changing one of
 * those values means changing the waits here. Every test except the scribble test ends with
 * NoExceptions.
 */
using System.Linq;
using Colorful;
using Evritro.GameElements;
using Evritro.GameElements.CaveFigures;
using Evritro.GameElements.Glyphs;
using Evritro.GameEvents;
using Evritro.GamePhase;
using Evritro.VisualEffects;
using MoreMountains.NiceVibrations;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Evritro.Peer.SceneParts;
using static Evritro.Tests.Scene;

namespace Evritro.Tests
{
    /// <summary>Jobs 27 to 29: the cave, the torch and the glyphs, the scribbles, the figures.</summary>
    public class CaveTests
    {
        /// <summary>
        /// Reads a float shader property from the first renderer under the component, inactive ones
        /// included, to follow a glyph's or figure's animation state.
        /// </summary>
        private static float Phase(Component c, string property) => c.GetComponentInChildren<Renderer>(true).sharedMaterial.GetFloat(property);

        [Fact]
        public void TheCaveRegistersShowsWhenThePortalIsPlacedBurstsItsLightGlitchesAndHides()
        {
            var s = new CaveScene();
            s.LoadCave();
            // Registration is checked before placement: the setup already knows the cave and
            // platform while both are still hidden.
            Assert.Same(s.Cave, s.Setup.CaveEnvironment);
            Assert.Same(s.Platform, s.Setup.CavePlatform);
            // The cave's root is expected under an object named Cave, with the glyphs on layer 9.
            Assert.Equal(("Cave", 9), (s.Cave.transform.parent.name, s.Switchers[0].gameObject.layer));
            Assert.False(s.Cave.gameObject.activeSelf || s.Platform.gameObject.activeSelf);

            s.PlacePortal();
            Assert.True(s.Cave.gameObject.activeSelf && s.Platform.gameObject.activeSelf);
            var light = s.Cave.GetEnvironmentLight();
            // Raising a rock makes the environment light flare. After one second it is bright with
            // almost no red; after about two seconds it is back to intensity 1 and white.
            Ev<GameEventInt>("RockRaised").Raise(null, 1);
            EngineHost.RunSeconds(1);
            Assert.True(light.intensity > 5.8f && light.color.r < 0.05f);
            EngineHost.RunSeconds(1.1f);
            Assert.Equal((1f, Color.white), (light.intensity, light.color));

            var glitch = s.Camera.GetComponent<Glitch>();
            var completed = 0;
            s.Cave.CameraGlitchTransition.OnGlitchComplete += () => completed++;
            // LoadCave sets the glitch duration to 2 seconds, so 2.1 seconds is enough for exactly
            // one completion.
            s.Cave.StartGlitch();
            Assert.True(glitch.enabled && glitch.Material.GetTexture("_CameraFeed"));
            EngineHost.RunSeconds(2.1f);
            Assert.Equal(1, completed);
            Assert.False(glitch.enabled);

            Ev("ToUniverse1").Raise(null);
            Assert.True(s.Cave.GetComponentInChildren<Animator>().GetBool(Animator.StringToHash("tCollapse")));
            s.Cave.Hide();
            Assert.False(s.Cave.gameObject.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void TheTorchFollowsTheCameraDimsNearGlyphsAndItsLightUnlocksAGlyph()
        {
            var s = new CaveScene(glyphs: 2);
            GameObject painting = null;
            s.LoadCave(cave =>
            {
                var statue = Go("Statue", cave);
                painting = Go("Painting", statue);
                Add<SkinnedMeshRenderer>(Go("Skin", statue));
                Add<FigureActivateOnGlyphUnlock>(statue, ("_onUnlock", CaveScene.GlyphUnlocked), ("_glyph", s.Glyphs[1]),
                    ("_activateObject", painting), ("_activationDelay", 1f));
            });
            s.PlacePortal();
            var torch = s.Setup.ArPlayer.Torchlight;
            var light = torch.GetComponentInChildren<Light>();
            // The camera is put at head height facing along +x, so the torch's follow offset can
            // be compared with TransformPoint(0, -0.8, 0).
            s.Camera.transform.SetPositionAndRotation(new Vector3(0, 1.5f, -1), Quaternion.Euler(0, 90, 0));
            EngineHost.RunSeconds(3);
            Assert.True(Vector3.Distance(s.Camera.transform.TransformPoint(0, -0.8f, 0), torch.transform.position) < 0.01f);
            Assert.False(torch.IsOn());

            // The torch stays off until the dimension switch is raised with true.
            CaveScene.DimensionSwitch.Raise(null, true);
            EngineHost.RunSeconds(3);
            Assert.True(torch.IsOn());
            Assert.InRange(light.intensity, 1.95f, 2f);
            // After this move the torch light falls from about 2 to about 1.5 within eight
            // seconds.
            s.Camera.transform.SetPositionAndRotation(new Vector3(1, 2.3f, -1), Quaternion.identity);
            EngineHost.RunSeconds(8);
            Assert.InRange(light.intensity, 1.49f, 1.52f);

            var unlocked = Heard(CaveScene.GlyphUnlocked);
            var gazes = Count(Ev("GlyphGazeStart"));
            // OnTriggerEnter is sent by hand with the torch's collider. The gaze starts at once,
            // and the unlock lands between 0.4 and 0.6 seconds later.
            s.Switchers[1].SendMessage("OnTriggerEnter", torch.GetComponent<Collider>());
            EngineHost.RunSeconds(0.4f);
            Assert.Equal(1, gazes());
            Assert.Empty(unlocked);
            EngineHost.RunSeconds(0.2f);
            Assert.Equal(new[] { s.Glyphs[1] }, unlocked);
            EngineHost.RunSeconds(1);
            // The painting's activation delay is 1 second, so it is active by this point.
            Assert.True(painting.activeSelf);
            EngineHost.RunSeconds(2);
            Assert.Equal(1f, Phase(s.Switchers[1], "_MaskShrink"));
            Assert.False(s.Switchers[1].GetComponent<Collider>().enabled);
            // Only the lit glyph unlocks; the other stays locked.
            Assert.False(s.Glyphs[0].IsUnlocked);

            // The extra 23 seconds outlast the 20 second restore wait, after which the same glyph
            // unlocks again and is heard a second time.
            EngineHost.RunSeconds(23);
            s.Switchers[1].SendMessage("OnTriggerEnter", torch.GetComponent<Collider>());
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(new[] { s.Glyphs[1], s.Glyphs[1] }, unlocked);
            NoExceptions();
        }

        [Fact]
        public void TheTorchLightsAScribbleWhichShowsItsLyrics()
        {
            var s = new CaveScene(glyphs: 2, scribble: true);
            ScribbleActivator activator = null;
            s.LoadCave(cave =>
            {
                var go = Go("Scribble", cave);
                go.AddComponent<AudioSource>().clip = new AudioClip { name = "whisper" };
                activator = Add<ScribbleActivator>(go, ("_scribble", s.Glyphs[1]), ("_arSceneSetup", s.Setup),
                    ("_scrollTexture", Add<ScrollTexture>(go)), ("_scribbleUnlocked", Ev<GameEventGlyphSetup>("ScribbleUnlocked")),
                    ("_caveStarted", Ev("EnteredCave")), ("_portalSwitched", CaveScene.DimensionSwitch), ("_displayDuration", 6f));
            });
            s.PlacePortal();
            Ev("EnteredCave").Raise(null);
            CaveScene.DimensionSwitch.Raise(null, true);
            var torch = s.Setup.ArPlayer.Torchlight;
            // The lyrics come from the Resources default for Lyrics1, instantiated under the
            // activator.
            var lyrics = activator.GetComponentsInChildren<MeshRenderer>(true).Single(r => r.name == "DefaultLyrics1(Clone)");
            Assert.Equal(3800, lyrics.sharedMaterial.renderQueue);
            Assert.False(activator.gameObject.activeSelf);

            s.Switchers[1].SendMessage("OnTriggerEnter", torch.GetComponent<Collider>());
            EngineHost.RunSeconds(0.6f);
            Assert.True(activator.gameObject.activeSelf);
            Assert.True(activator.GetComponent<AudioSource>().isPlaying);
            // While the scribble is shown, the torch is off. After the 6 second display and the
            // steps before it, the torch is back on and the activator is hidden.
            Assert.False(torch.IsOn());
            Assert.Contains(EngineHost.LogLines, l => l.EndsWith("SCRIBBLE_FOUND"));
            EngineHost.RunSeconds(1.1f);
            // The camera feed is dimmed to 0.4 grey before the glitch starts.
            Assert.Equal(new Color(.4f, .4f, .4f), s.Ar.GetCameraMaterial().color);
            EngineHost.RunSeconds(1);
            Assert.True(s.Camera.GetComponent<Glitch>().enabled);
            EngineHost.RunSeconds(1);
            Assert.Equal(1f, lyrics.sharedMaterial.GetColor("_TintColor").a);
            Assert.NotEqual(Vector2.zero, lyrics.sharedMaterial.mainTextureOffset);
            EngineHost.RunSeconds(9.5f);
            Assert.True(torch.IsOn());
            Assert.False(activator.gameObject.activeSelf);
            NoExceptions();
        }

        [Fact]
        public void AnUnlockedGlyphsFigureIsLaseredInDancesWandersAndLeaves()
        {
            var s = new CaveScene();
            s.LoadCave(cave => Add<CaveVibrationController>(Go("Haptics", cave), ("_onGlyphGazeStart", Ev("GlyphGazeStart")),
                ("_onGlyphGazeComplete", Ev("GlyphGazeComplete")), ("_onGlyphGazeCompleteHaptic", HapticTypes.Success)));
            s.PlacePortal();
            var spawned = Heard(CaveScene.FigureSpawned);
            var holder = s.Holders[0];
            // Unlocking the glyph asset directly skips the torch gaze.
            s.Glyphs[0].UnlockGlyph();
            Assert.Contains("Haptic: Success", EngineHost.LogLines);

            EngineHost.RunSeconds(1);
            var laser = holder.GetComponentInChildren<LineRenderer>();
            var figure = holder.GetComponentInChildren<CaveFigure>();
            Assert.True(laser.enabled);
            Assert.Equal(1f, laser.startWidth, 3);
            Assert.InRange(laser.GetPosition(1).z, 0.3f, 0.4f);
            Assert.Contains(holder.GetComponentsInChildren<AudioSource>(), a => a.isPlaying);
            Assert.Equal("Figure0", figure.name);
            Assert.Equal(0f, figure.FigureMaterial.GetFloat("_TransitionPhase"));

            // About 3.5 seconds after the unlock the figure is told to appear. By about 6.1
            // seconds its transition is complete, it dances, the laser is off and FigureSpawned
            // has carried its transform exactly once.
            EngineHost.RunSeconds(2.5f);
            var animator = figure.GetComponent<Animator>();
            Assert.True(animator.GetBool(Animator.StringToHash("tAppear")));
            EngineHost.RunSeconds(2.6f);
            Assert.Equal(1f, figure.FigureMaterial.GetFloat("_TransitionPhase"));
            // The Dance.B value wired in AddGlyph reads back as iDance 2.
            Assert.Equal(2, animator.GetInteger(Animator.StringToHash("iDance")));
            Assert.False(laser.enabled);
            Assert.Equal(new[] { figure.transform }, spawned);

            // After dancing, the figure wanders. In this run it is still present 20 seconds after
            // this point and gone by 23.
            var standing = figure.transform.position;
            EngineHost.RunSeconds(8);
            Assert.NotEqual(standing, figure.transform.position);
            EngineHost.RunSeconds(12);
            // Unity's bool conversion tells whether the figure has been destroyed.
            Assert.True(figure);
            EngineHost.RunSeconds(3);
            Assert.False(figure);
            NoExceptions();
        }

        [Fact]
        public void AFigureRemovedDuringItsRevealTakesItsLaserAndItsQueuedStepsAlong()
        {
            var s = new CaveScene();
            s.LoadCave();
            s.PlacePortal();
            var holder = s.Holders[0];
            s.Glyphs[0].UnlockGlyph();
            EngineHost.RunSeconds(3.1f);
            var figure = holder.GetComponentInChildren<CaveFigure>();
            // _onRemove is private to the holder, so it is read through EngineHost.Get and raised
            // while the figure is still being revealed.
            EngineHost.Get<GameEvent>(holder, "_onRemove").Raise(null);
            EngineHost.RunSeconds(3);
            // Removal during the reveal must also switch off the laser and drop the queued steps,
            // and the figure must be destroyed within three seconds.
            Assert.False(holder.GetComponentInChildren<LineRenderer>().enabled);
            Assert.False(figure);
            NoExceptions();
        }
    }
}
