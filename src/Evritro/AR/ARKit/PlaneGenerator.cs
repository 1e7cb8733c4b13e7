/*
 * Switches ARKit plane visualisation on and off by creating or destroying an anchor manager and
 * setting the shared plane prefab. It also exposes the current plane anchors, returning an empty
 * sequence while inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;

namespace Evritro.AR.ARKit
{
    public class PlaneGenerator : MonoBehaviour
    {
        [SerializeField] private GameObject _planePrefab;

        /// <summary>
        /// Null while inactive; its presence is what GetCurrentPlaneAnchors checks.
        /// </summary>
        private UnityARAnchorManager _unityArAnchorManager;
        private bool _isActive;
        private readonly IEnumerable<ARPlaneAnchorGameObject> _emptyPlanes = new ARPlaneAnchorGameObject[]{};
        
        public void SetActive(bool isActive)
        {
            // Repeated calls with the same state return early, so the manager is neither recreated
            // nor destroyed twice.
            if (_isActive == isActive)
            {
                return;   
            }
            
            _isActive = isActive;
            
            if (_isActive)
            {
                if (_unityArAnchorManager == null)
                {
                    _unityArAnchorManager = new UnityARAnchorManager();
                }
                // Setting the prefab globally lets new planes be drawn with it.
                UnityARUtility.InitializePlanePrefab(_planePrefab);
            }
            else
            {
                // Turning off destroys the manager and clears the prefab, so no planes are tracked
                // or drawn until reactivation.
                _unityArAnchorManager?.Destroy();
                _unityArAnchorManager = null;
                UnityARUtility.InitializePlanePrefab(null);
            }
        }

        private void OnDestroy()
        {
            // Releases the manager if the component is destroyed while still active.
            _unityArAnchorManager?.Destroy();
        }
        
        public IEnumerable<ARPlaneAnchorGameObject> GetCurrentPlaneAnchors()
        {
            // Returns an empty sequence while inactive, so callers never receive null.
            return _unityArAnchorManager == null ? _emptyPlanes : _unityArAnchorManager.GetCurrentPlaneAnchors();
        }
    }
}
