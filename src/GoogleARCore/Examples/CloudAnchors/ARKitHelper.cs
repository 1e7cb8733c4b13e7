/*
 * Helper for the ARKit path. RaycastPlane always reports no hit and a default pose, and
 * CreateAnchor makes a new GameObject named "User Anchor" with a UnityARUserAnchorComponent,
 * places it at the given pose and returns that component.
 */
using GoogleARCore;
using UnityEngine;
using UnityEngine.XR.iOS;

namespace GoogleARCore.Examples.CloudAnchors
{
    public class ARKitHelper
    {
        public bool RaycastPlane(Camera camera, float x, float y, out Pose hitPose)
        {
            hitPose = new Pose();
            return false;
        }

        public Component CreateAnchor(Pose pose)
        {
            GameObject anchorGo = new GameObject("User Anchor");
            Component anchor = anchorGo.AddComponent<UnityARUserAnchorComponent>();
            anchorGo.transform.position = pose.position;
            anchorGo.transform.rotation = pose.rotation;
            return anchor;
        }
    }
}
