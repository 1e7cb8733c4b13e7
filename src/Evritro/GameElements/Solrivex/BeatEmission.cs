/*
 * Emits a burst of _particleCount particles from the assigned particle system on each frame the
 * space key goes down.
 */
using UnityEngine;

namespace Evritro.GameElements.Solrivex
{
    public class BeatEmission : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _solrivexEmissionParticles;
        [SerializeField] private int _particleCount = 5000;
        
        private void Update()
        {
            if (Input.GetKeyDown("space"))
            {
                _solrivexEmissionParticles.Emit(_particleCount);
            }
        }
    }
}
