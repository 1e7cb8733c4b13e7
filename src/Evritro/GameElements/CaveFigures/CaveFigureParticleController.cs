/*
 * Drives particle effects on a cave figure: a burst at each foot when it lands, and an optional
 * body effect. Activate runs a one-time setup that creates one particle system per foot and the
 * body system. It also points every child particle system with a skinned-mesh shape at the
 * configured renderer. Later Activate calls only lift the deactivated flag. While set up, feet are
 * enabled and the controller is not deactivated, Update checks each foot every frame; Play fires
 * the body effect.
 */
using System;
using UnityEngine;

namespace Evritro.GameElements.CaveFigures
{
    public class CaveFigureParticleController : MonoBehaviour
    {
        /// <summary>
        /// Configured in the inspector; each foot owns its own particle instance.
        /// </summary>
        [Serializable]
        public class Foot
        {
            [SerializeField] private Transform _footTransform;
            [SerializeField] private float _offset;

            private ParticleSystem _particleSystem;
            /// <summary>
            /// Starting grounded means a foot already on the floor does not fire at first; a burst
            /// needs a lift followed by a landing.
            /// </summary>
            private bool _grounded = true;

            public Vector3 Position => _footTransform.position;
            public bool Grounded => _grounded;
            
            public void Setup(ParticleSystem p, Transform parent)
            {
                // The instance is parented to the controller, so its localPosition is in the same
                // space used by CheckGrounded.
                _particleSystem = Instantiate(p, parent);
            }

            public bool CheckGrounded(Transform parent, float distToFloor = 0.1f)
            {
                var local = parent.InverseTransformPoint(_footTransform.position);
                // Height is measured in the parent's local space, plus the foot's offset.
                var nearFloor = local.y + _offset < distToFloor;

                // Puts the particles at the foot's projection onto the parent's y = 0 plane.
                local.y = 0;
                _particleSystem.transform.localPosition = local;

                if (!nearFloor && _grounded)
                {
                    _grounded = false;
                }

                // Only a change from lifted to near the floor plays the burst and returns true;
                // staying on the floor returns false.
                if (nearFloor && !_grounded)
                {
                    _grounded = true;
                    _particleSystem.Play();
                    return true;
                }

                // The burst is stopped as soon as the foot is lifted again.
                if (!nearFloor && _particleSystem.isPlaying)
                {
                    _particleSystem.Stop();
                }

                return false;
            }
        }

        [SerializeField] private SkinnedMeshRenderer _skinnedMeshRenderer;
        /// <summary>
        /// Passed to CheckGrounded on every call, so it replaces that method's 0.1 default; with
        /// offset 0, a foot at local y 0.01 counts as near the floor.
        /// </summary>
        [SerializeField] private float _distToFloor = 0.02f;
        [Header("Feet")]
        [SerializeField] private bool _feetEnabled;
        [SerializeField] private Foot[] _feet;
        [SerializeField] private ParticleSystem _feetParticleSystemPrefab;
        [Header("Body")]
        [SerializeField] private bool _bodyEnabled;
        [SerializeField] private Transform _bodyJoint;
        [SerializeField] private ParticleSystem _bodyParticleSystemPrefab;
        private ParticleSystem _bodyParticleSystem;
        private bool _setupDone;
        private bool _deactivated;

        /// <summary>
        /// Turns the foot checks back on; the setup runs only once, so particle systems are not
        /// duplicated.
        /// </summary>
        public void Activate() {
            _deactivated = false;
            if (_setupDone) {
                return;
            }

            _setupDone = true;

            foreach (var foot in _feet) {
                foot.Setup(_feetParticleSystemPrefab, transform);
            }

            // The body system is created only when it is enabled and both the prefab and the joint
            // are set; parenting it to the joint makes it follow the body.
            if (_bodyEnabled && _bodyParticleSystemPrefab != null && _bodyJoint != null) {
                _bodyParticleSystem = Instantiate(_bodyParticleSystemPrefab, _bodyJoint.position, _bodyJoint.rotation, _bodyJoint);
            }
            
            // This also picks up the foot and body instances created just above.
            var particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
            foreach (var ps in particleSystems)
            {
                if (ps.shape.shapeType != ParticleSystemShapeType.SkinnedMeshRenderer) {
                    continue;
                }
                
                // The shape module is a struct view of the particle system, so setting a property
                // on the copy still applies to the system.
                var shape = ps.shape;
                shape.skinnedMeshRenderer = _skinnedMeshRenderer;
            }
        }

        /// <summary>
        /// Turns off foot checks until the next Activate.
        /// </summary>
        public void Deactivate() {
            _deactivated = true;
        }

        private void Update() {
            if (!_setupDone || !_feetEnabled || _deactivated) {
                return;
            }
            
            for (var i = 0; i < _feet.Length; i++) {
                var foot = _feet[i];
                foot.CheckGrounded(transform, _distToFloor);
            }
        }

        public void Play() {
            // Does nothing before Activate or when no body system was created.
            if (!_setupDone || _bodyParticleSystem == null) {
                return;
            }
            
            _bodyParticleSystem.Play();
        }
    }
}
