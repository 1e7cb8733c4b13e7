/*
 * Carries out the shared AR handler contract on ARKit. It runs a world tracking session with
 * gravity alignment and horizontal plane detection. Raycasts go through the CloudAnchors
 * ARKitHelper, and tracked planes come from the PlaneGenerator component. Re-enabling plane
 * visualisation restarts the session, which drops its anchors. Cloud anchors are not provided and
 * throw.
 */
using System;
using System.Linq;
using GoogleARCore;
using UnityEngine;
using UnityEngine.XR.iOS;
using Object = UnityEngine.Object;

namespace Evritro.AR.ARKit
{
    public class ARKitHandler : AbstractArHandler
    {
        #region ARKit Setup

        [SerializeField] [Header("ARKit Setup")]
        private Camera _firstPersonCamera;

        [SerializeField] private PointCloudParticles _pointCloud;
        [SerializeField] private PlaneGenerator _planeGenerator;

        #endregion
        
        /// <summary>
        /// The helper does the plane raycasts and local anchor creation for this handler.
        /// </summary>
        private readonly GoogleARCore.Examples.CloudAnchors.ARKitHelper _arKitHelper =
            new GoogleARCore.Examples.CloudAnchors.ARKitHelper();

        public override void Initialize()
        {
            GetCamera().tag = "MainCamera";
            // Starts the session fresh; the camera is tagged first so it can be found as the main
            // camera.
            ResetScene();
        }

        private static void ResetScene()
        {
            var config = new ARKitWorldTrackingSessionConfiguration(
                UnityARAlignment.UnityARAlignmentGravity,
                UnityARPlaneDetection.Horizontal);
            // Running with these options removes existing anchors and resets tracking, so earlier
            // placements and planes are lost.
            UnityARSessionNativeInterface.GetARSessionNativeInterface().RunWithConfigAndOptions(config,
                UnityEngine.XR.iOS.UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors |
                UnityEngine.XR.iOS.UnityARSessionRunOption.ARSessionRunOptionResetTracking);
        }

        public override void EnablePlaneVisualisation(bool enabled)
        {
            if (enabled)
            {
                // Enabling visualisation restarts the session, so plane detection begins again
                // from nothing.
                ResetScene();
            }
            
            // The point cloud is optional and skipped when not assigned; the plane generator is
            // always required.
            if (_pointCloud)
            {
                _pointCloud.SetActive(enabled);
            }
            
            _planeGenerator.SetActive(enabled);
        }

        public override Camera GetCamera()
        {
            return _firstPersonCamera;
        }

        public override bool PlaneHit(Vector2 screenPosition, out Pose hitPose)
        {
            if (_arKitHelper.RaycastPlane(_firstPersonCamera, screenPosition.x, screenPosition.y, out var hitResult))
            {
                // The helper's raycast yields a Pose directly, so it is passed through unchanged.
                hitPose = hitResult;
                return true;
            }

            hitPose = Pose.identity;
            return false;
        }

        public override bool IsPlaneHit(Vector2 screenPosition)
        {
            return _arKitHelper.RaycastPlane(_firstPersonCamera, screenPosition.x, screenPosition.y, out var hitResult);
        }

        public override void EnableCameraFeed(bool isEnabled)
        {
            // Turning off UnityARVideo hides the live camera image.
            GetCamera().GetComponent<UnityARVideo>().enabled = isEnabled;
            // Depth-only clearing keeps the video background visible; Skybox clearing replaces it
            // once the feed is off.
            GetCamera().clearFlags = isEnabled ? CameraClearFlags.Depth : CameraClearFlags.Skybox;
        }

        public override Texture GetCameraFeed()
        {
            return GetCamera().GetComponent<UnityARVideo>().GetCameraFeed();
        }

        /// <summary>
        /// True when the plane generator holds any plane anchor; it returns an empty sequence while
        /// inactive, so this is then false.
        /// </summary>
        public override bool HasTrackedPlanes()
        {
            return _planeGenerator.GetCurrentPlaneAnchors().Any();
        }

        public override bool TryCreateAnchor(Vector2 screenPosition, out Component anchor)
        {
            // Uses the same raycast as PlaneHit, so an anchor is only created where a plane is
            // hit.
            if (PlaneHit(screenPosition, out Pose hitPose))
            {
                anchor = _arKitHelper.CreateAnchor(hitPose);
                return true;
            }

            anchor = null;
            return false;
        }

        public override float TrackedPlanesHorizontalAreaSize()
        {
            float size = 0;
            var planeAnchors = _planeGenerator.GetCurrentPlaneAnchors();
            foreach (var planeAnchor in planeAnchors)
            {
                var extent = planeAnchor.planeAnchor.extent;
                // Adds x times z extent for each plane; planes of 1 by 2 and 3 by 0.5 give 2 + 1.5
                // = 3.5.
                size += extent.x * extent.z;
            }

            return size;
        }

        /// <summary>
        /// Cloud anchors throw NotSupportedException on this handler, so callers must not call them
        /// on ARKit.
        /// </summary>
        public override void CreateCloudAnchor(Component anchor, Action<HostedAnchorResults> onFinished)
        {
            throw new NotSupportedException();
        }

        public override void ResolveCloudAnchor(string anchorId, Action<HostedAnchorResults> onFinished)
        {
            throw new NotSupportedException();
        }

        public override Material GetCameraMaterial()
        {
            return GetCamera().GetComponent<UnityARVideo>().m_ClearMaterial;
        }
    }
}
