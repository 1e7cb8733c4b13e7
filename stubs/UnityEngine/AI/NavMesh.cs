// Stand-in for the Unity engine's navigation (UnityEngine.AI): the whole world is one walkable
// surface; an agent on it walks its transform straight to its destination, frame by frame.
using System;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public struct OffMeshLinkData
    {
        public Vector3 endPos { get; internal set; }
    }

    public static class NavMesh
    {
        /// <summary>Every point is on the walkable surface, so the nearest one is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return maxDistance >= 0f;
        }
    }

    public sealed class NavMeshAgent : Behaviour, IFrameTick
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private float m_BaseOffset;
        [SerializeField] private bool m_AutoTraverseOffMeshLink = true;
        [NonSerialized] private bool m_HasPath;
        [NonSerialized] private Vector3 m_Destination;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        public float stoppingDistance { get => m_StoppingDistance; set => m_StoppingDistance = value; }
        public float baseOffset { get => m_BaseOffset; set => m_BaseOffset = value; }
        public bool autoTraverseOffMeshLink { get => m_AutoTraverseOffMeshLink; set => m_AutoTraverseOffMeshLink = value; }

        /// <summary>An enabled agent on an active object stands on the walkable surface.</summary>
        public bool isOnNavMesh => isActiveAndEnabled;
        /// <summary>No off-mesh links exist on the one flat surface.</summary>
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public Vector3 velocity { get; private set; }
        public Vector3 destination => m_HasPath ? m_Destination : Position;
        public float remainingDistance => m_HasPath ? Vector3.Distance(Position, m_Destination) : 0f;

        private Vector3 Position => transform.position - Vector3.up * m_BaseOffset;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        /// <summary>Walks toward the destination at speed, turning toward the way it walks, until within
        /// stoppingDistance; a disabled agent loses its path.</summary>
        void IFrameTick.Tick(float deltaTime)
        {
            if (!isActiveAndEnabled) m_HasPath = false;
            float remaining = remainingDistance;
            if (!m_HasPath || remaining < m_StoppingDistance || remaining == 0f || deltaTime <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            var from = Position;
            var to = Vector3.MoveTowards(from, m_Destination, m_Speed * deltaTime);
            velocity = (to - from) / deltaTime;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            var rotation = flat.sqrMagnitude > 0f ? Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), m_AngularSpeed * deltaTime) : transform.rotation;
            transform.SetPositionAndRotation(to + Vector3.up * m_BaseOffset, rotation);
        }
    }
}
