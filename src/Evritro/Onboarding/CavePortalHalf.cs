using DG.Tweening;
using UnityEngine;

namespace Evritro.Onboarding
{
    /// <summary>
    /// One half of the cave portal. It grows open from nothing each time it is shown.
    /// </summary>
    public abstract class CavePortalHalf : MonoBehaviour
    {
        [SerializeField] private float _openDuration = 1f;

        private Vector3 _openScale;

        /// <summary>
        /// Jumps the opening to its end.
        /// </summary>
        public void CompleteVisuals()
        {
            DOTween.Kill(this, true);
        }

        private void Awake()
        {
            _openScale = transform.localScale;
        }

        private void OnEnable()
        {
            DOTween.Kill(this);
            transform.localScale = Vector3.zero;
            DOVirtual.Float(0f, 1f, _openDuration, t => transform.localScale = _openScale * t).SetId(this);
        }
    }
}
