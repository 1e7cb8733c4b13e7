using Temple.GameEvents;
using UnityEngine;

namespace Evritro.Onboarding
{
    /// <summary>
    /// The outer half of the cave portal: the ring frame and the Portal that switches between the
    /// real world and the cave. It raises the dimension switch whenever the Portal's state changes,
    /// as when the player walks through it.
    /// </summary>
    public class OuterCavePortal : CavePortalHalf
    {
        [SerializeField] private Portal _portal;
        [SerializeField] private GameObject _frame;

        [Header("Raise Events")] [SerializeField]
        private GameEventBool _onDimensionSwitch;

        private bool _dimensionSwitched;

        public Portal Portal => _portal;
        public GameObject Frame => _frame;

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        private void LateUpdate()
        {
            RaiseOnDimensionSwitch();
        }

        /// <summary>
        /// Also checked when hidden, since hiding the pair may switch the dimensions back first.
        /// </summary>
        private void OnDisable()
        {
            RaiseOnDimensionSwitch();
        }

        private void RaiseOnDimensionSwitch()
        {
            if (_portal.dimensionSwitched == _dimensionSwitched)
            {
                return;
            }

            _dimensionSwitched = _portal.dimensionSwitched;
            _onDimensionSwitch.Raise(this, _dimensionSwitched);
        }
    }
}
