using GoogleARCore;
using UnityEngine;

public static class CameraExtensions
{
    /// <summary>
    /// Removes the scripts on the camera's object, such as image effects, except the AR
    /// background renderer that draws the camera feed. The Camera and its Skybox stay.
    /// </summary>
    public static void ClearCameraComponents(this Camera camera)
    {
        foreach (var component in camera.GetComponents<MonoBehaviour>())
        {
            if (!(component is ARCoreBackgroundRenderer))
            {
                Object.Destroy(component);
            }
        }
    }
}
