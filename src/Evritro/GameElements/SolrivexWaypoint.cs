/*
 * Waypoints form a singly linked chain through _nextWaypoint, which is drawn as gizmo lines in the
 * editor. GetPath turns the chain from this waypoint onward into an array of positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evritro.GameElements
{
    public class SolrivexWaypoint : MonoBehaviour
    {
        [SerializeField] private SolrivexWaypoint _nextWaypoint;

        public SolrivexWaypoint NextWaypoint => _nextWaypoint;

        private void OnDrawGizmos()
        {
            if (_nextWaypoint != null)
                Gizmos.DrawLine(transform.position, _nextWaypoint.transform.position);
        }

        /// <summary>
        /// Returns the positions of the following waypoints, not this one, along with the summed
        /// segment lengths starting from this one. E.g. A(0,0,0) to B(3,4,0) to C(3,4,12) gives [B,
        /// C] and 17. A lone waypoint returns its own position and 0. The walk stops only at a null
        /// next, so the links must end.
        /// </summary>
        public Vector3[] GetPath(out float dist)
        {
            dist = 0;
            if (_nextWaypoint == null)
            {
                return new Vector3[] {transform.position};
            }
            var path = new List<Vector3>();
            var current = this;
            while (current.NextWaypoint != null)
            {
                dist += Vector3.Distance(current.transform.position, current.NextWaypoint.transform.position);
                current = current.NextWaypoint;
                path.Add(current.transform.position);
            }

            return path.ToArray();
        }
        /// <summary>
        /// Returns the same points as the overload above, without the distance.
        /// </summary>
        public Vector3[] GetPath()
        {
            if (_nextWaypoint == null)
            {
                return new Vector3[] {transform.position};
            }
            var path = new List<Vector3>();
            var current = this;
            while (current.NextWaypoint != null)
            {
                current = current.NextWaypoint;
                path.Add(current.transform.position);
            }

            return path.ToArray();
        }
    }
}
