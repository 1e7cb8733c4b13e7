// Stand-in for Unity's ARKit plugin (UnityEngine.XR.iOS): plain. The code is the Android build, so
// no ARKit session ever runs: a run keeps its configuration, no frame or plane anchor arrives.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR.iOS
{
    public enum UnityARAlignment { UnityARAlignmentGravity }
    public enum UnityARPlaneDetection { Horizontal = 1 }

    [Flags]
    public enum UnityARSessionRunOption { ARSessionRunOptionResetTracking = 1, ARSessionRunOptionRemoveExistingAnchors = 2 }

    public struct ARKitWorldTrackingSessionConfiguration
    {
        public UnityARAlignment alignment;
        public UnityARPlaneDetection planeDetection;

        public ARKitWorldTrackingSessionConfiguration(UnityARAlignment alignment, UnityARPlaneDetection planeDetection)
        {
            this.alignment = alignment;
            this.planeDetection = planeDetection;
        }
    }

    public struct UnityARCamera
    {
        public Vector3[] pointCloudData;
    }

    public class UnityARSessionNativeInterface
    {
        public delegate void ARFrameUpdate(UnityARCamera camera);

        private static UnityARSessionNativeInterface s_Instance;
        private ARKitWorldTrackingSessionConfiguration m_Config;
        private UnityARSessionRunOption m_RunOptions;

        public static event ARFrameUpdate ARFrameUpdatedEvent;

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => s_Instance ?? (s_Instance = new UnityARSessionNativeInterface());

        public void RunWithConfigAndOptions(ARKitWorldTrackingSessionConfiguration config, UnityARSessionRunOption runOptions)
        {
            m_Config = config;
            m_RunOptions = runOptions;
        }
    }

    public class UnityARVideo : MonoBehaviour
    {
        public Material m_ClearMaterial;

        /// <summary>No ARKit camera runs here, so there is no feed.</summary>
        public Texture GetCameraFeed() => null;
    }

    public class UnityARUserAnchorComponent : MonoBehaviour { }

    public struct ARPlaneAnchor
    {
        public Vector3 extent;
    }

    public class ARPlaneAnchorGameObject
    {
        public ARPlaneAnchor planeAnchor;
    }

    public class UnityARAnchorManager
    {
        /// <summary>
        /// Nothing in this stub adds to this list, so GetCurrentPlaneAnchors always returns it
        /// empty, unlike the plugin's manager, which fills it with the plane anchors that ARKit
        /// reports.
        /// </summary>
        private readonly List<ARPlaneAnchorGameObject> m_Planes = new List<ARPlaneAnchorGameObject>();

        public List<ARPlaneAnchorGameObject> GetCurrentPlaneAnchors() => m_Planes;
        /// <summary>
        /// This only clears the list, unlike the plugin's Destroy, which also destroys each plane's
        /// game object.
        /// </summary>
        public void Destroy() => m_Planes.Clear();
    }

    public static class UnityARUtility
    {
        private static GameObject s_PlanePrefab;

        public static void InitializePlanePrefab(GameObject go) => s_PlanePrefab = go;
    }
}
