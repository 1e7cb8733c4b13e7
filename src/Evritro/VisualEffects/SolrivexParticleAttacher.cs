/*
 * Creates one particle system per configured attach point when the scene starts and lets callers
 * play or stop all of them together. Each attach point supplies a parent transform, a local offset
 * and a shape radius. SetupParticleSystems instantiates the prefab at the offset converted to
 * world space, parents it there and applies the radius. EnableParticles works only on the systems
 * created this way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evritro.VisualEffects
{
    public class SolrivexParticleAttacher : MonoBehaviour
    {
        [System.Serializable]

        public class ParticleAttachPoint
        {
            [SerializeField] private Transform _parent = null;
            [SerializeField] private Vector3 _offset;
            [SerializeField] private float _radius;

            public Transform Parent => _parent;
            public Vector3 Offset => _offset;
            public float Radius => _radius;

            /// <summary>
            /// Copies the parent, local position and shape radius from an existing particle system
            /// into this attach point.
            /// </summary>
            public void Setup(ParticleSystem p)
            {
                _parent = p.transform.parent;
                _offset = p.transform.localPosition;
                _radius = p.shape.radius;
            }
        }

        /// <summary>
        /// When true, only attach points at even indices (0, 2, 4, ...) get a particle system.
        /// </summary>
        [SerializeField] private bool _skipEverySecond = false;
        [SerializeField] private ParticleSystem _particleSystemPrefab = null;
        [SerializeField] private ParticleAttachPoint[] _particleAttachPoints = null;

        private ParticleSystem[] _particleSystems = null;

        void Start()
        {
            SetupParticleSystems();
        }

        private void SetupParticleSystems()
        {
            List<ParticleSystem> particleSystems = new List<ParticleSystem>();
            for (int i = 0; i < _particleAttachPoints.Length; i++)
            {
                ParticleAttachPoint pAP = _particleAttachPoints[i];
                // TransformPoint converts the parent-local offset to a world position, so the new
                // instance lands at the offset inside its parent. World rotation is identity, not
                // the parent's rotation.
                ParticleSystem pSys = Instantiate(_particleSystemPrefab, pAP.Parent.TransformPoint(pAP.Offset), Quaternion.identity, pAP.Parent);

                // ShapeModule is a struct that writes through to the particle system, so setting
                // radius on this copy changes the instance.
                ParticleSystem.ShapeModule shape = pSys.shape;
                shape.radius = pAP.Radius;

                particleSystems.Add(pSys);

                if (_skipEverySecond)
                {
                    // Together with the loop's own increment, this advances two places. With five
                    // attach points, indices 0, 2 and 4 are used.
                    i++;
                }
            }
            _particleSystems = particleSystems.ToArray();
        }

        public void EnableParticles(bool enabled)
        {
            // Calls before Start has built the systems, or with no attach points, do nothing.
            if (_particleSystems == null || _particleSystems.Length <= 0) return;
            for (int i = 0; i < _particleSystems.Length; i++)
            {
                if (enabled)
                    _particleSystems[i].Play();
                else
                    _particleSystems[i].Stop();
            }
        }
    }
}
