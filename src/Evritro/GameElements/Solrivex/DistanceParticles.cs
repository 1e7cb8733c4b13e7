/*
 * Each frame, scales the beat particles' start size by the squared distance between the mesh and
 * the main camera.
 */
using UnityEngine;

namespace Evritro.GameElements.Solrivex
{
    public class DistanceParticles : MonoBehaviour
    {
        [SerializeField] private GameObject _solrivexMesh;
        [SerializeField] private ParticleSystem _beatParticles;

        private float _distance;
        
        private Transform _cameraTransform;

        private void Update()
        {
            // Camera.main is looked up again every frame until one exists, and then cached.
            if (!_cameraTransform)
            {
                _cameraTransform = Camera.main ? Camera.main.transform : null;
                
                if (!_cameraTransform)
                    return;
            }
            
            // E.g. a distance of 7 gives 49 / 70 = 0.7, so the size multiplier below is 1 + 2.8 =
            // 3.8.
            _distance = Vector3.SqrMagnitude(_solrivexMesh.transform.position - _cameraTransform.position) / 70;

            var mainModule = _beatParticles.main;
            mainModule.startSizeMultiplier = (1 + 4 * _distance);
        }
    }
}
