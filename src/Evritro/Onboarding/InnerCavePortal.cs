using UnityEngine;

namespace Evritro.Onboarding
{
    /// <summary>
    /// The inner half of the cave portal, seen from inside the cave.
    /// </summary>
    public class InnerCavePortal : CavePortalHalf
    {
        /// <summary>
        /// True when the viewer is on the side the portal faces.
        /// </summary>
        public bool IsPlayerInFrontOfPortal()
        {
            var toViewer = Camera.main.transform.position - transform.position;
            return Vector3.Dot(toViewer, transform.forward) > 0f;
        }
    }
}
