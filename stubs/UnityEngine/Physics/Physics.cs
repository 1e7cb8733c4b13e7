// Stand-in for the Unity engine's Collider, BoxCollider, Rigidbody and ForceMode: plain, no
// physics simulation runs (nothing sends trigger messages); they keep the values set on them.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, VelocityChange = 2 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        /// <summary>A force over one physics step on a body of mass 1.</summary>
        public void AddForce(Vector3 force) => velocity += force * Time.fixedDeltaTime;

        /// <summary>A torque in the body's own axes, added to the angular velocity (unit inertia), which stays
        /// within maxAngularVelocity.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            var change = transform.TransformDirection(torque) * (mode == ForceMode.VelocityChange ? 1f : Time.fixedDeltaTime);
            var w = angularVelocity + change;
            angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
        }
    }
}
