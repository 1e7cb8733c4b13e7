using DG.Tweening;
using UnityEngine;

namespace Evritro.Onboarding
{
    /// <summary>
    /// The inner half of the cave portal, seen from inside the cave. It grows open when shown,
    /// like the outer half.
    /// </summary>
    public class InnerCavePortal : MonoBehaviour
    {
        [SerializeField] private float _openDuration = 1f;

        private Vector3 _openScale;

        /// <summary>
        /// True when the viewer is on the side the portal faces.
        /// </summary>
        public bool IsPlayerInFrontOfPortal()
        {
            var toViewer = Camera.main.transform.position - transform.position;
            return Vector3.Dot(toViewer, transform.forward) > 0f;
        }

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
