/*
 * Carries out the shared AR handler contract on ARCore. Screen taps are raycast against detected
 * planes to get poses or to create local anchors. Plane queries refill one reused list from the
 * session on each call. Cloud anchor hosting and resolving wait for the XPSession task through
 * ARManager and wrap the outcome in HostedAnchorResults. Initialize must run before the session is
 * used, because it tags the camera and sets horizontal plane finding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evritro.AR.ARCore
{
    public class ARCoreHandler : AbstractArHandler
    {
        #region ARCore Setup

        [SerializeField] [Header("ARCore Setup")]
        private Camera _firstPersonCamera;

        [SerializeField] private GameObject _planeVisualisation;
        [SerializeField] private ARCoreSession _arCoreSession;

        #endregion

        /// <summary>
        /// Reused buffer that Session.GetTrackables fills on each query, so no new list is
        /// allocated per call.
        /// </summary>
        private readonly List<DetectedPlane> _allPlanesArCore = new List<DetectedPlane>();

        public override void Initialize()
        {
            // Tagging the camera as MainCamera lets code that looks up Camera.main find the AR
            // camera.
            GetCamera().tag = "MainCamera";
            // Only horizontal planes are searched for, which the area computation further down
            // assumes.
            _arCoreSession.SessionConfig.PlaneFindingMode = DetectedPlaneFindingMode.Horizontal;
        }

        public override void EnablePlaneVisualisation(bool enabled)
        {
            _planeVisualisation.SetActive(enabled);
        }

        public override Camera GetCamera()
        {
            return _firstPersonCamera;
        }

        public override bool PlaneHit(Vector2 screenPosition, out Pose hitPose)
        {
            TrackableHit hit;
            // PlaneWithinPolygon only accepts hits inside a detected plane's polygon, not on its
            // unbounded extension.
            if (Frame.Raycast(screenPosition.x, screenPosition.y,
                TrackableHitFlags.PlaneWithinPolygon, out hit))
            {
                hitPose = hit.Pose;
                return true;
            }

            // On a miss the out value is Pose.identity, so callers must check the returned bool.
            hitPose = Pose.identity;
            return false;
        }

        public override bool IsPlaneHit(Vector2 screenPosition)
        {
            TrackableHit hit;
            return Frame.Raycast(screenPosition.x, screenPosition.y,
                TrackableHitFlags.PlaneWithinPolygon, out hit);
        }

        public override void EnableCameraFeed(bool isEnabled)
        {
            GetCamera().GetComponent<ARCoreBackgroundRenderer>().ToggleCameraRender(isEnabled);
        }

        public void StopPlaneDetection()
        {
        }

        public override Texture GetCameraFeed()
        {
            return Frame.CameraImage.Texture;
        }

        /// <summary>
        /// Returns true as soon as one plane is currently Tracking; paused or stopped planes are
        /// skipped.
        /// </summary>
        public override bool HasTrackedPlanes()
        {
            Session.GetTrackables(_allPlanesArCore, TrackableQueryFilter.All);

            foreach (var detectedPlane in _allPlanesArCore)
            {
                if (detectedPlane.TrackingState != TrackingState.Tracking) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raycasts like PlaneHit, but attaches the new anchor to the plane that was hit, so it
        /// follows that plane's updates.
        /// </summary>
        public override bool TryCreateAnchor(Vector2 screenPosition, out Component anchor)
        {
            if (Frame.Raycast(screenPosition.x, screenPosition.y,
                TrackableHitFlags.PlaneWithinPolygon, out var hit))
            {
                anchor = hit.Trackable.CreateAnchor(hit.Pose);
                return true;
            }

            anchor = null;
            return false;
        }

        /// <summary>
        /// Sums the rectangular extents of tracking planes, for example planes of 2 by 1.5 and 0.5
        /// by 0.5 give 3 + 0.25 = 3.25 square units.
        /// </summary>
        public override float TrackedPlanesHorizontalAreaSize()
        {
            Session.GetTrackables(_allPlanesArCore, TrackableQueryFilter.All);
            float size = 0;
            foreach (var detectedPlane in _allPlanesArCore)
            {
                if (detectedPlane.TrackingState != TrackingState.Tracking) continue;
                size += detectedPlane.ExtentX * detectedPlane.ExtentZ;
            }
            
            return size;
        }

        public override void CreateCloudAnchor(Component anchor, Action<HostedAnchorResults> onFinished)
        {
            // The anchor must be an ARCore Anchor; any other Component fails the cast.
            ARManager.WaitForTask(XPSession.CreateCloudAnchor((Anchor) anchor), delegate(CloudAnchorResult result)
            {
                var results = new HostedAnchorResults
                {
                    Response = result.Response
                };

                // HostedAnchor and AnchorID are only filled on Success, so on other responses they
                // keep their defaults.
                if (results.Response == CloudServiceResponse.Success)
                {
                    results.HostedAnchor = result.Anchor.gameObject;
                    results.AnchorID = result.Anchor.CloudId;
                }

                onFinished(results);
            });
        }

        public override void ResolveCloudAnchor(string anchorId, Action<HostedAnchorResults> onFinished)
        {
            ARManager.WaitForTask(XPSession.ResolveCloudAnchor(anchorId),
                delegate(CloudAnchorResult cloudAnchorResult)
                {
                    // AnchorID echoes the requested id even when resolving fails, and HostedAnchor
                    // is only set on Success.
                    var results = new HostedAnchorResults
                    {
                        AnchorID = anchorId,
                        Response = cloudAnchorResult.Response,
                    };

                    if (results.Response == CloudServiceResponse.Success)
                    {
                        results.HostedAnchor = cloudAnchorResult.Anchor.gameObject;
                    }

                    onFinished(results);
                });
        }

        /// <summary>
        /// Returns the material that the ARCore background renderer uses to draw the camera image.
        /// </summary>
        public override Material GetCameraMaterial()
        {
           return GetCamera().GetComponent<ARCoreBackgroundRenderer>().BackgroundMaterial;
        }
    }
}
