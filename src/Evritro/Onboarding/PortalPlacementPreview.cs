using Evritro.AR;
using ExtensionMethods;
using UnityEngine;

namespace Evritro.Onboarding
{
    /// <summary>
    /// Shows the portal at the floor hit under the reticle while placement runs, and hides it
    /// while there is no hit.
    /// </summary>
    public class PortalPlacementPreview : MonoBehaviour
    {
        [SerializeField] private GameObject _preview;

        private ARManager _arManager;

        public void Initialize(ARManager arManager)
        {
            _arManager = arManager;
        }

        public void Dispose()
        {
            Destroy(gameObject);
        }

        private void Update()
        {
            var hasHit = _arManager.LowerPlaneReticleHit(out Pose pose);
            _preview.SetActive(hasHit);
            if (hasHit)
            {
                transform.SetPose(pose);
            }
        }
    }
}
