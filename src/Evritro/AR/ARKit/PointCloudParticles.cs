/*
 * Draws the latest ARKit point cloud as particles. SetActive(true) subscribes to ARKit frame
 * updates and creates a particle system from the prefab, and SetActive(false) unsubscribes and
 * destroys it. The frame callback only stores the newest point array and raises a flag. Update
 * rewrites the particles once per flagged frame and then clears the flag.
 */
using UnityEngine;
using UnityEngine.XR.iOS;

namespace Evritro.AR.ARKit
{
    // Position & Size update from ARKit tutorial at https://developer.apple.com/documentation/arkit/displaying_an_ar_experience_with_metal
    public class PointCloudParticles : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _pointCloudParticlePrefab;
        [SerializeField] private int _maxPointsToShow;
        [SerializeField] private float _particleSize = 1;

        private bool _frameUpdated;
        private Vector3[] _pointCloudData;
        private ParticleSystem _currentPs;
        private bool _isActive;

        /// <summary>
        /// Calls that repeat the current state return early, so the particle system is created or
        /// destroyed only when the state actually changes.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if (_isActive == isActive)
            {
                return;
            }

            _isActive = isActive;

            if (_isActive)
            {
                UnityARSessionNativeInterface.ARFrameUpdatedEvent += ArFrameUpdated;
                _currentPs = Instantiate(_pointCloudParticlePrefab);
            }
            else
            {
                UnityARSessionNativeInterface.ARFrameUpdatedEvent -= ArFrameUpdated;
                Destroy(_currentPs.gameObject);
            }
        }

        /// <summary>
        /// Only stores the data and sets a flag; Update, which runs at most once per rendered
        /// frame, does the particle work.
        /// </summary>
        private void ArFrameUpdated(UnityARCamera camera)
        {
            _pointCloudData = camera.pointCloudData;
            _frameUpdated = true;
        }

        private void Update()
        {
            if (!_isActive || !_frameUpdated)
            {
                return;
            }

            // No points, a null array or a zero cap all take the else branch, which clears the
            // display.
            if (_pointCloudData != null && _pointCloudData.Length > 0 && _maxPointsToShow > 0)
            {
                // The count is capped: with 1200 points and a cap of 500, only the first 500
                // points in the array become particles.
                int numParticles = Mathf.Min(_pointCloudData.Length, _maxPointsToShow);
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[numParticles];
                int i = 0;

                foreach (Vector3 point in _pointCloudData)
                {
                    particles[i].position = point;
                    particles[i].startColor = new Color(1f, 1f, 1f);
                    particles[i].startSize = _particleSize;

                    i++;
                    if (i >= numParticles)
                    {
                        break;
                    }
                }

                _currentPs.SetParticles(particles, numParticles);
            }
            else
            {
                // When no particles to draw a single empty particle is needed to prevent ParticleSystem.SetParticle from erroring out
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1];
                particles[0].startSize = 0;

                _currentPs.SetParticles(particles, 1);
            }

            // Clearing the flag keeps Update from rebuilding the same data again before the next
            // ARKit frame arrives.
            _frameUpdated = false;
        }
    }
}
