using Temple.SceneLoader;
using UnityEngine;
using Xunit;

namespace Evritro.Tests
{
    public class SceneLoaderTests
    {
        public SceneLoaderTests() => EngineHost.Reset();

        [Fact]
        public void LoadScenesLoadsTheListedScenesOnTheNextFrame()
        {
            var loaded = 0;
            EngineHost.RegisterScene("Main", () => { loaded++; new GameObject("main object"); });
            var loader = EngineHost.Set(ScriptableObject.CreateInstance<SceneLoader>(), "_scenes", new[] { "Main" });

            loader.LoadScenes();
            Assert.Equal(0, loaded);
            EngineHost.RunFrames(1);

            Assert.Equal(1, loaded);
            Assert.NotNull(GameObject.Find("main object"));
            Assert.False(SceneLoader.IsLoadingInProgress);
        }
    }
}
