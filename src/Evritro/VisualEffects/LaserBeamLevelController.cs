using DG.Tweening;
using UnityEngine;

namespace Evritro.VisualEffects
{
    /// <summary>
    /// Sets the beam under this root to a stage from 0 (off) to 3 (strongest) by scaling its
    /// width; the beam's length stays.
    /// </summary>
    public class LaserBeamLevelController : MonoBehaviour
    {
        [SerializeField] [Tooltip("Width of the beam at levels 0 to 3")]
        private float[] _levelWidths = { 0f, 0.35f, 0.7f, 1f };
        [SerializeField] private float _duration = 1f;

        private Tween _widthTween;

        public void SetLaserBeamLevel(int level, bool animate)
        {
            _widthTween.Kill();
            if (!animate)
            {
                SetWidth(_levelWidths[level]);
                return;
            }

            _widthTween = DOVirtual.Float(transform.localScale.x, _levelWidths[level], _duration, SetWidth);
        }

        /// <summary>
        /// Scales the beam down to nothing.
        /// </summary>
        public void DeactivateLaserBeam()
        {
            SetLaserBeamLevel(0, true);
        }

        private void SetWidth(float width)
        {
            transform.localScale = new Vector3(width, transform.localScale.y, width);
        }
    }
}
