/*
 * Checks SceneLoader and LoadOnClick against engine-host scenes whose builders record their names,
 * so each test sees which scenes were built and in what order. The constructor resets the test
 * world, clearing static loader state such as the in-progress flag, and registers Main and Extra.
 * Loader events and options are private fields set by name, with fresh event objects wired to
 * counters.
 */
using System.Collections.Generic;
using Temple.GameEvents;
using Temple.SceneLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 3: SceneLoader.LoadScenes and LoadOnClick.</summary>
    public class SceneLoaderTests
    {
        /// <summary>
        /// Names of the scenes whose builders have run, in build order; a scene that is refused or
        /// still pending is absent.
        /// </summary>
        private readonly List<string> _built = new List<string>();

        public SceneLoaderTests()
        {
            TestWorld.Reset();
            foreach (var scene in new[] { "Main", "Extra" })
                EngineHost.RegisterScene(scene, () => _built.Add(scene));
        }

        [Fact]
        public void LoadScenesLoadsTheFirstSceneSingleAndTheRestAdditive()
        {
            var loaded = new List<string>();
            var allLoaded = 0;
            var loader = TestWorld.Loader("LoadGame", "Main", "Extra");
            EngineHost.Set(loader, "_sceneLoaded", ScriptableObject.CreateInstance<GameEventString>());
            EngineHost.Get<GameEventString>(loader, "_sceneLoaded").AddAction(loader, (sender, scene) => loaded.Add(scene));
            EngineHost.Set(loader, "_allScenesLoaded", ScriptableObject.CreateInstance<GameEvent>());
            EngineHost.Get<GameEvent>(loader, "_allScenesLoaded").AddAction(loader, sender => allLoaded++);
            // An object in the current scene; a single-mode load of the first scene must destroy
            // it.
            EngineHost.Build(() => new GameObject("old scene object"));

            // Without a transition or the async option, the whole load finishes within one frame.
            loader.LoadScenes();
            EngineHost.RunFrames(1);

            Assert.Equal(new[] { "Main", "Extra" }, _built);
            Assert.Equal(new[] { "Main", "Extra" }, loaded);
            Assert.Equal(1, allLoaded);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            // The first scene becomes active and the second is added on top, so two scenes are
            // open.
            Assert.Equal(2, SceneManager.sceneCount);
            Assert.Null(GameObject.Find("old scene object"));
            Assert.False(SceneLoader.IsLoadingInProgress);
        }

        [Fact]
        public void ALoadWhileOneRunsIsRefused()
        {
            // The fade transition spreads the load over many frames, so the second loader's call
            // lands while the first is still running.
            var loader = EngineHost.Set(TestWorld.Loader("LoadMain", "Main"), "_transitionPrefab", TestWorld.FadePrefab());
            var other = TestWorld.Loader("LoadExtra", "Extra");

            loader.LoadScenes();
            other.LoadScenes();

            // The refusal is logged with the running loader's name, and the refused load never
            // runs.
            Assert.True(TestWorld.Logged("Error: [SceneLoader] Loading of LoadMain is already in progress."));
            // Waits, with a bound, for the flag to clear, then one more frame so that a late build
            // of Extra would show up.
            Assert.True(EngineHost.RunUntil(() => !SceneLoader.IsLoadingInProgress, 120));
            EngineHost.RunFrames(1);
            Assert.Equal(new[] { "Main" }, _built);
        }

        [Fact]
        public void AnAsyncLoadRunsBehindTheTransition()
        {
            var finished = 0;
            var loader = EngineHost.Set(TestWorld.Loader("LoadMain", "Main"), "_transitionPrefab", TestWorld.FadePrefab());
            EngineHost.Set(loader, "_asyncLoading", true);
            EngineHost.Set(loader, "_transitionFinished", ScriptableObject.CreateInstance<GameEvent>());
            EngineHost.Get<GameEvent>(loader, "_transitionFinished").AddAction(loader, sender => finished++);

            loader.LoadScenes();
            // Five frames in, nothing is built: the async load waits behind the transition.
            EngineHost.RunFrames(5);
            Assert.Empty(_built);

            // transitionFinished fires once, and by then Main has been built.
            Assert.True(EngineHost.RunUntil(() => finished == 1, 120));
            Assert.Equal(new[] { "Main" }, _built);
        }

        [Fact]
        public void TheLoaderSceneHandsTheLoadBack()
        {
            EngineHost.RegisterScene("Loader", () => new GameObject("loader").AddComponent<IntermediateLoaderScene>());
            var loader = TestWorld.Loader("LoadMain", "Main");
            EngineHost.Set(loader, "_useLoaderScene", true);
            EngineHost.Set(loader, "_loaderScene", "Loader");

            loader.LoadScenes();
            // After one frame the intermediate Loader scene is active and Main is not yet built;
            // on the next frame its component hands the load back to Main.
            EngineHost.RunFrames(1);
            Assert.Equal("Loader", SceneManager.GetActiveScene().name);
            Assert.Empty(_built);

            EngineHost.RunFrames(1);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "Main" }, _built);
        }

        [Fact]
        public void LoadOnClickLoadsWithItsTagAndIgnoresAClickRightAfterThePress()
        {
            LoadOnClick button = null;
            EngineHost.Build(() => button = new GameObject("Play").AddComponent<LoadOnClick>());
            EngineHost.Set(button, "_loadOnClick", TestWorld.Loader("LoadMain", "Main"));
            EngineHost.Set(button, "_loadTag", "replay");

            EngineHost.RunFrames(1);
            // A click right after the press is ignored. The same click five frames later loads
            // Main and publishes the button's tag as the loader's LoadTag.
            button.OnPointerDown(null);
            button.OnPointerClick(null);
            EngineHost.RunFrames(1);
            Assert.Empty(_built);

            EngineHost.RunFrames(5);
            button.OnPointerClick(null);
            EngineHost.RunFrames(1);
            Assert.Equal(new[] { "Main" }, _built);
            Assert.Equal("replay", SceneLoader.LoadTag);
        }
    }
}
