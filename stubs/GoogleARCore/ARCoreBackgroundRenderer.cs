// Stand-in for GoogleARCore's ARCoreBackgroundRenderer (with this project's ToggleCameraRender).
using UnityEngine;

namespace GoogleARCore
{
    public class ARCoreBackgroundRenderer : MonoBehaviour
    {
        public Material BackgroundMaterial;

        /// <summary>Whether the camera image is drawn behind the scene; set by ToggleCameraRender.</summary>
        public bool CameraRenderEnabled { get; private set; } = true;

        public void ToggleCameraRender(bool enable) => CameraRenderEnabled = enable;
    }
}
