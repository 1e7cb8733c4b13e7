// Stand-in for GoogleARCore's frame and trackables: raycasts from the camera against the simulated floor plane, anchors at poses.
using UnityEngine;

namespace GoogleARCore
{
    public enum TrackingState { Tracking, Paused, Stopped }

    public enum TrackableQueryFilter { All }

    [System.Flags]
    public enum TrackableHitFlags { PlaneWithinPolygon = 1 }

    public struct TrackableHit
    {
        public Pose Pose { get; internal set; }
        public Trackable Trackable { get; internal set; }
    }

    public abstract class Trackable
    {
        public abstract TrackingState TrackingState { get; }

        /// <summary>A new GameObject with an Anchor at the pose; null when this trackable is not tracking.</summary>
        public Anchor CreateAnchor(Pose pose)
        {
            if (TrackingState != TrackingState.Tracking) return null;
            var anchor = new GameObject("Anchor").AddComponent<Anchor>();
            anchor.transform.SetPositionAndRotation(pose.position, pose.rotation);
            return anchor;
        }
    }

    /// <summary>The simulated floor: horizontal, facing up, an ExtentX by ExtentZ rectangle around Center.</summary>
    public class DetectedPlane : Trackable
    {
        private readonly ARCoreSession _session;
        internal readonly Vector3 Center;

        internal DetectedPlane(ARCoreSession session, Vector3 center)
        {
            _session = session;
            Center = center;
        }

        public float ExtentX { get; private set; }
        public float ExtentZ { get; private set; }

        public override TrackingState TrackingState => !_session ? TrackingState.Stopped
            : _session.Status == SessionStatus.Tracking ? TrackingState.Tracking : TrackingState.Paused;

        internal void Grow(float by, float max)
        {
            ExtentX = Mathf.Min(ExtentX + by, max);
            ExtentZ = Mathf.Min(ExtentZ + by, max);
        }

        internal bool Contains(Vector3 point) =>
            Mathf.Abs(point.x - Center.x) <= ExtentX / 2f && Mathf.Abs(point.z - Center.z) <= ExtentZ / 2f;
    }

    public class Anchor : MonoBehaviour
    {
    }

    public static class Frame
    {
        /// <summary>Casts the ray from Camera.main through screen pixel (x, y) onto the floor; hits only inside
        /// its tracked area, while the session tracks.</summary>
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = default;
            var session = ARCoreSession.Current;
            var camera = Camera.main;
            if (!session || session.Status != SessionStatus.Tracking || session.Floor == null || !camera
                || (filter & TrackableHitFlags.PlaneWithinPolygon) == 0) return false;

            var eye = camera.transform;
            float tanHalf = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            var direction = eye.rotation * new Vector3((2f * x / Screen.width - 1f) * tanHalf * aspect,
                (2f * y / Screen.height - 1f) * tanHalf, 1f);
            var floor = session.Floor;
            // The floor is hit only from above, by a ray going down.
            if (direction.y >= 0f || eye.position.y <= floor.Center.y) return false;

            var point = eye.position + direction * ((floor.Center.y - eye.position.y) / direction.y);
            if (!floor.Contains(point)) return false;

            hitResult = new TrackableHit { Pose = new Pose(point, Quaternion.identity), Trackable = floor };
            return true;
        }

        public static class CameraImage
        {
            /// <summary>The device camera's image while a session runs, else null.</summary>
            public static Texture Texture => ARCoreSession.Current ? ARCoreSession.Current.CameraImage : null;
        }
    }
}
