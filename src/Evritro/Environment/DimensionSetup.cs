/*
 * Gives the Portal effect the outer cave Dimension as dimension1 and the inner one as dimension2
 * at Start, and exposes both dimensions read-only to other code.
 */
using UnityEngine;

namespace Evritro.Environment
{
    public class DimensionSetup : MonoBehaviour
    {
        [SerializeField] private Dimension _outerCaveDimension;
        [SerializeField] private Dimension _innerCaveDimension;
        [SerializeField] private Portal _portalEffect;

        public Dimension InnerCaveDimension => _innerCaveDimension;
        public Dimension OuterCaveDimension => _outerCaveDimension;
        
        private void Start()
        {
            _portalEffect.dimension1 = _outerCaveDimension;
            _portalEffect.dimension2 = _innerCaveDimension;
        }
    }
}
