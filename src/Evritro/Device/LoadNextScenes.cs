/*
 * Waits one frame after Start, then asks the assigned SceneLoader to load its scenes.
 */
using System.Collections;
using Temple.SceneLoader;
using UnityEngine;

namespace Evritro.Device
{
    public class LoadNextScenes : MonoBehaviour
    {
        [SerializeField] private SceneLoader _loadNext;

        private IEnumerator Start()
        {
            yield return null;
            _loadNext.LoadScenes();
        }
    }
}
