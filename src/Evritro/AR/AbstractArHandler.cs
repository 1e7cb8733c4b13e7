/*
 * Abstract base that lets the rest of the program drive ARCore and ARKit through one interface:
 * setup, plane queries, screen-point raycasts, anchors, the camera feed and cloud anchors.
 */
using System;
using UnityEngine;

namespace Evritro.AR
{
    public abstract class AbstractArHandler : MonoBehaviour
    {
        public abstract void Initialize();

        public abstract void EnablePlaneVisualisation(bool enabled);

        public abstract Camera GetCamera();

        public abstract bool PlaneHit(Vector2 screenPosition, out Pose hitPose);

        public abstract bool HasTrackedPlanes();

        public abstract bool IsPlaneHit(Vector2 screenPosition);

        public abstract void EnableCameraFeed(bool isEnabled);

        public abstract Texture GetCameraFeed();

        /// <summary>
        /// Implementations return false and a null anchor when no plane is under the screen point.
        /// </summary>
        public abstract bool TryCreateAnchor(Vector2 screenPosition, out Component anchor);

        public abstract float TrackedPlanesHorizontalAreaSize();

        /// <summary>
        /// The ARKit implementation throws NotSupportedException for both cloud anchor methods.
        /// </summary>
        public abstract void CreateCloudAnchor(Component lastPlacedAnchor, Action<HostedAnchorResults> onFinished);

        public abstract void ResolveCloudAnchor(string anchorId, Action<HostedAnchorResults> onFinished);

        public abstract Material GetCameraMaterial();
    }
}
