/*
 * Turns this object every frame so its forward axis points at the main camera. It retries the
 * Camera.main lookup while no camera is found.
 */
using UnityEngine;

namespace Evritro.GameElements
{
    public class LookAtCamera : MonoBehaviour
    {
        private Camera _camera;

        private void Start()
        {
            _camera = Camera.main;
            
        }

        private void Update()
        {
            if (!_camera)
            {
                _camera = Camera.main;
                if (!_camera)
                {
                    return;
                }
            }

            transform.LookAt(_camera.transform);
        }
    }
}
