using UnityEngine;

namespace Evritro.Networking
{
    /// <summary>
    /// A pose sent as a SyncVar, field by field. Synced stays false until a pose is set.
    /// </summary>
    public struct SyncPose
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public bool Synced;
    }
}
