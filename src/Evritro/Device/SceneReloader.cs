/*
 * Provides a singleton that reloads scenes. It first destroys the AR anchors through the AR
 * setup's manager, then asks the SceneLoader to load scenes, passing true and an optional tag that
 * defaults to empty.
 */
using Evritro.AR;
using Temple.SceneLoader;
using UnityEngine;

namespace Evritro.Device
{

    public class SceneReloader : MonoSingleton<SceneReloader>
    {
        [SerializeField] private ARSceneSetup _arSceneSetup;
        [SerializeField] private SceneLoader _sceneLoader;

        public void Reload(string loadTag = "")
        {
            _arSceneSetup.ArManager.DestroyAnchors();
            _sceneLoader.LoadScenes(true, loadTag);
        }
    }

}
