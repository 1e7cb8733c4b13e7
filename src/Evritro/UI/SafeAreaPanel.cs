/*
 * Fits this object's RectTransform to the device safe area. It checks every frame and rewrites the
 * anchors only when the area has changed.
 */
using UnityEngine;

namespace Evritro.UI
{
    public class SafeAreaPanel : MonoBehaviour {

        private RectTransform _rectTransform;
        /// <summary>
        /// Starts as an empty rect, so the first real safe area read in Awake differs from it and
        /// is applied.
        /// </summary>
        private Rect _lastSafeArea = new Rect(0, 0, 0, 0);

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            Refresh();
        }

        private void Update()
        {
            Refresh();
        }

        private void Refresh()
        {
            Rect safeArea = SafeAreaHelper.SafeArea;

            if (safeArea != _lastSafeArea)
            {
                ApplySafeArea(safeArea);
            }
        }

        private void ApplySafeArea(Rect r)
        {
            _lastSafeArea = r;

            // Pixel corners become anchor fractions of the parent. For example, on a 1125 by 2436
            // screen with a safe area starting at y 102 and 2202 tall, the anchors span y 0.042 to
            // 0.946.
            Vector2 anchorMin = r.position;
            Vector2 anchorMax = r.position + r.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            _rectTransform.anchorMin = anchorMin;
            _rectTransform.anchorMax = anchorMax;
        }
    }
}
