/*
 * Drives an Animator's look-at IK toward an optional target. During each IK pass, the look-at
 * weight eases toward 1 when look-at is enabled and a target is set, and toward 0 otherwise. The
 * look-at point moves at a capped speed toward the target's offset point, or toward one unit ahead
 * of the head when there is no target. The LookAtTarget property and the SetLookAtEnabled
 * overloads set the state this pass reads.
 */
using System;
using UnityEngine;

namespace Evritro.GameElements.Humanoids
{
    public class HumanoidLookAt : MonoBehaviour
    {
        [SerializeField] private Transform _lookAtTarget;
        [SerializeField] private Vector3 _lookAtOffset;

        [HeaderAttribute("Components")]
        [SerializeField] private Animator _animator;
        [SerializeField] private Transform _headJoint;
        
        private float _lookAtWeight;
        private Vector3 _lookAtPosition;

        [SerializeField] private bool _lookAtEnabled = true;

        [SerializeField]
        [HeaderAttribute("Tweakables")]
        private float _weightSmooth = 2f;
        [SerializeField] private float _lookAtPositionSmooth = 2f;
        [SerializeField] [Range(0, 1)] private float _bodyWeight = 0.05f;
        [SerializeField] [Range(0, 1)] private float _headWeight = 0.333f;
        [SerializeField] [Range(0, 1)] private float _eyesWeight = 1f;
        [SerializeField] [Range(0, 1)] private float _clampWeight = 0.5f;

        public Transform LookAtTarget
        {
            get => _lookAtTarget;
            set => _lookAtTarget = value;
        }

        public Transform Head => _headJoint;

        private void Awake()
        {
            // Seeds the point one unit ahead of the head, so the first IK frames do not sweep in
            // from the world origin.
            _lookAtPosition = _headJoint.position + transform.forward;
        }

        /// <summary>
        /// Unity calls this only when IK Pass is enabled on an Animator layer.
        /// </summary>
        private void OnAnimatorIK()
        {
            // Lerp with deltaTime times _weightSmooth gives an eased approach. At 60 fps with
            // smoothing 2, t is about 0.033, so the first frame after enabling moves the weight
            // from 0 to about 0.033.
            _lookAtWeight = Mathf.Lerp(_lookAtWeight, (_lookAtEnabled && LookAtTarget != null) ? 1 : 0, Time.deltaTime * _weightSmooth);
            
            _animator.SetLookAtWeight(_lookAtWeight, _bodyWeight, _headWeight, _eyesWeight, _clampWeight);
            // MoveTowards caps the step at _lookAtPositionSmooth units per second, about 0.033
            // units per frame at 60 fps. The offset is in the target's local space, so the
            // target's rotation and scale apply to it.
            _lookAtPosition = Vector3.MoveTowards(_lookAtPosition, ((LookAtTarget != null) ? LookAtTarget.TransformPoint(_lookAtOffset) : _headJoint.position + transform.forward), _lookAtPositionSmooth * Time.deltaTime);

            _animator.SetLookAtPosition(_lookAtPosition);
        }

        private void OnDrawGizmos()
        {
            if (LookAtTarget != null)
            {
                Gizmos.color = Color.yellow;

                // In edit mode the smoothed point is never updated, so the gizmo draws a line to
                // the target itself.
                if (!Application.isPlaying)
                {
                    Gizmos.DrawLine(_headJoint.position, LookAtTarget.position);
                }
                else
                {
                    Gizmos.DrawLine(_headJoint.position, _lookAtPosition);
                }
            }
        }

        private void Reset()
        {
            _animator = GetComponent<Animator>();
        }
        
        /// <summary>
        /// Keeps the current target and offset. Disabling only fades the weight, and the point
        /// still follows the target.
        /// </summary>
        public void SetLookAtEnabled(bool enabled) {
            _lookAtEnabled = enabled;
        }
        public void SetLookAtEnabled(bool enabled, Transform target)
        {
            _lookAtEnabled = enabled;
            _lookAtTarget = target;
        }
        public void SetLookAtEnabled(bool enabled, Transform target, Vector3 offset)
        {
            _lookAtEnabled = enabled;
            _lookAtTarget = target;
            _lookAtOffset = offset;
        }
    }
}
