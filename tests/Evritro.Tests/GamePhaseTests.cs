/*
 * Drives the main scene through its phases and screens. MainScene builds and loads the scene,
 * optionally with some phases left out or with content added. The tests then move the flow on by
 * calling UI state methods, raising named events, clicking a button, tapping the placement target
 * and walking the camera. After each step they check which phase object is active and which UI
 * state is current. Each MainScene is disposed by its using declaration at the end of its test.
 */
using System;
using System.Linq;
using Evritro.GameEvents;
using Evritro.GamePhase;
using Evritro.Networking;
using Evritro.Peer;
using Temple.GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Jobs 16 and 17: the main scene's start (MainSceneStart) and the single-player flow
    /// through the phases and screens.</summary>
    public class GamePhaseTests
    {
        public GamePhaseTests() => TestWorld.Reset();

        /// <summary>
        /// GetComponentInChildren with true also searches inactive objects; the result is the
        /// phase's GameObject, or null when no such component is found.
        /// </summary>
        private static GameObject Phase<T>(MainScene scene) => scene.SceneStart.GetComponentInChildren<T>(true) is Component c ? c.gameObject : null;

        [Fact]
        public void TheMainSceneStartsTheArSessionAndTheIntroAndDisposesThePhases()
        {
            using var scene = new MainScene().Load();
            var setup = scene.Setup;
            Assert.Same(scene.Ar, setup.ArManager);
            Assert.Same(scene.Camera, Camera.main);
            Assert.Same(scene.Portal, setup.CavePortal.OuterPortal.Portal);
            Assert.False(setup.CavePortal.OuterPortal.gameObject.activeSelf);
            Assert.NotNull(setup.Universe2Environment);
            // GetComponentsInChildren without true skips inactive objects, so IntroPhase must be
            // the only active phase at start.
            Assert.Equal(new[] { "IntroPhase" }, scene.SceneStart.GetComponentsInChildren<IGamePhase>().Select(p => p.GetType().Name));
            Assert.True(scene.Ui.IsCurrentState(scene.Ui.IntroSequenceState));

            // Leaving the scene disposes the phases: the intro no longer hears the mode choice.
            EngineHost.RegisterScene("Other", () => { });
            // After the switch to another scene, raising OnboardingStart must cause no exception,
            // since the disposed phases no longer react.
            SceneManager.LoadScene("Other");
            EngineHost.RunFrames(1);
            scene.Ev<GameEventMultiPlayerState>("OnboardingStart").Raise(null, MultiplayerState.SinglePlayer);
            EngineHost.RunFrames(1);
            Scene.NoExceptions();
        }

        [Fact]
        public void APhaseMissingFromTheSceneCannotBeEntered()
        {
            // The scene is built from AllPhases without its first entry. Entering IntroPhase then
            // logs a "Not defined in phase table" exception, and the intro screen is never shown.
            using var scene = new MainScene(false, MainScene.AllPhases.Skip(1).ToArray()).Load();
            Assert.Contains(EngineHost.LogLines, l => l.StartsWith("Exception:") && l.Contains("Not defined in phase table: Evritro.GamePhase.IntroPhase"));
            Assert.False(scene.Ui.IsCurrentState(scene.Ui.IntroSequenceState));
        }

        [Fact]
        public void CancellingTheScanReloadsTheMainScene()
        {
            using var scene = new MainScene().Load();
            var first = scene.SceneStart;
            scene.Ui.SingleOrMultiState.SinglePlayerMode();
            EngineHost.RunSeconds(1);
            Assert.True(Phase<ScanEnvironmentPhase>(scene).activeSelf);

            // Cancel reloads the scene. Three frames later the old SceneStart is destroyed, a new
            // one is in place with the intro active, and the AR manager is the same object.
            scene.Ev<GameEvent>("Cancel").Raise(null);
            EngineHost.RunFrames(3);
            Assert.False(first);
            Assert.NotSame(first, scene.SceneStart);
            Assert.True(Phase<IntroPhase>(scene).activeSelf);
            Assert.False(Phase<ScanEnvironmentPhase>(scene).activeSelf);
            Assert.Same(scene.Ar, scene.Setup.ArManager);
            Scene.NoExceptions();
        }

        [Fact]
        public void TheSinglePlayerFlowGoesFromTheIntroThroughTheCaveToUniverse1()
        {
            using var scene = new MainScene(content: true).Load();
            var ui = scene.Ui;
            var setup = scene.Setup;

            // Intro: the player taps skip while the video plays, then chooses single player.
            var skip = EngineHost.Get<Button>(ui.IntroSequenceState, "_skipButton");
            Assert.True(skip.gameObject.activeInHierarchy);
            skip.onClick.Invoke();
            // Skipping the video must reach the mode choice within RunUntil's limit of 5. Scanning
            // below is given a limit of 600.
            Assert.True(EngineHost.RunUntil(() => ui.IsCurrentState(ui.SingleOrMultiState), 5));
            ui.SingleOrMultiState.SinglePlayerMode();

            // Scan until the floor is large enough, then tap to place the portal at the reticle.
            Assert.True(EngineHost.RunUntil(() => ui.IsCurrentState(ui.PlayspaceState), 600));
            Assert.True(Phase<PlacePortalPhase>(scene).activeSelf);
            // A pointer click on the placement target stands for the tap. Two frames later the
            // play screen and the outside-cave phase are active.
            scene.PlacementTap.OnPointerClick(new PointerEventData());
            EngineHost.RunFrames(2);
            Assert.True(ui.IsCurrentState(ui.PlayState));
            Assert.True(Phase<OutsideCavePhase>(scene).activeSelf);
            Assert.True(setup.CaveEnvironment.gameObject.activeSelf);

            // Walk into the portal: the torch lights up inside the cave.
            SceneParts.Walk(scene.Camera, new Vector3(0f, 0f, 2f));
            EngineHost.RunSeconds(1);
            Assert.True(scene.Portal.dimensionSwitched);
            Assert.False(Phase<OutsideCavePhase>(scene).activeSelf);
            Assert.True(setup.ArPlayer.Torchlight.IsOn());

            // Light the six glyphs with the torch (the engine's trigger message): the sixth first unlock
            // summons the artist, once; a glyph unlocked again does not count.
            var unlocked = Scene.Heard(scene.Ev<GameEventGlyphSetup>("GlyphUnlocked"));
            var summoned = 0;
            scene.Ev<GameEvent>("SpawnSolrivex").AddAction(setup, sender => summoned++);
            var beam = setup.ArPlayer.Torchlight.GetComponent<Collider>();
            foreach (var glyph in scene.GlyphObjects)
            {
                Assert.Equal(0, summoned);
                glyph.gameObject.SendMessage("OnTriggerEnter", beam);
                EngineHost.RunSeconds(1);
                // After each glyph is lit, glyph 0 is unlocked again. The check at the top of the
                // loop shows this repeat never summons; only the sixth distinct unlock does.
                scene.Glyphs[0].UnlockGlyph();
            }
            // Distinct drops the repeated glyph 0 unlocks, and the remaining order must match
            // scene.Glyphs.
            Assert.Equal(scene.Glyphs, unlocked.Distinct());
            Assert.Equal(1, summoned);

            // The cave's finale requests Universe 1.
            scene.Ev<GameEvent>("RequestUniverse1").Raise(null);
            EngineHost.RunFrames(2);
            Assert.True(Phase<Universe1Phase>(scene).activeSelf);
            Assert.True(setup.Universe1Environment.gameObject.activeSelf);
            // Entering Universe 1 makes its EarthNode the cave environment's parent.
            Assert.Same(setup.Universe1Environment.EarthNode, setup.CaveEnvironment.transform.parent);
            Scene.NoExceptions();
        }
    }
}
