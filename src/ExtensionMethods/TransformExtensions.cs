using UnityEngine;

namespace ExtensionMethods {
    public static class TransformExtensions {
        
        // Assigns the position and rotation of the game object given in a pose
        public static void SetPose(this Transform transform, Pose pose)
        {
            transform.SetPositionAndRotation(pose.position, pose.rotation);
        }
        
        // Adds the poses values to the current transform position and rotation
        public static void AddPose(this Transform transform, Pose pose)
        {
            // Both offsets act in world space. The position is added, and the pose rotation is
            // multiplied on the left, so it turns the object about world axes.
            transform.SetPositionAndRotation(
                pose.position + transform.position,
                pose.rotation * transform.rotation);
        }
    }
}
