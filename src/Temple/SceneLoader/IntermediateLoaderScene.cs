using UnityEngine;

namespace Temple.SceneLoader
{
    /// <summary>
    /// Sits in the loader scene and hands control back to the SceneLoader that opened it.
    /// </summary>
    public class IntermediateLoaderScene : MonoBehaviour
    {
        public static SceneLoader ScenesToLoad { get; set; }

        private void Start()
        {
            var loader = ScenesToLoad;
            ScenesToLoad = null;
            if (loader)
                loader.OnLoaderSceneLoaded();
        }
    }
}
