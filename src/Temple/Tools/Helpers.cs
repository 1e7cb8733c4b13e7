using System;

using UnityEngine;
using UnityEngine.UI;

namespace Temple.Tools
{
    public static class Helpers
    {
        #region UI STUFF

        /// <summary>
        /// Set the transform position to zero. Works with RectTransforms and normal ones.
        /// </summary>
        /// <param name="transform"></param>
        public static void SetLocalPositionZero(Transform transform)
        {
            if (transform is RectTransform rectTransform)
                rectTransform.anchoredPosition3D = Vector3.zero;
            else
                transform.localPosition = Vector3.zero;
        }

        public static bool IsWideScreen()
        {
            // Aspect above 1.4 counts as wide: 1920x1080 gives 1.78 (wide), 1024x768 gives 1.33
            // (not). Needs a camera tagged MainCamera.
            Rect pixelRect = Camera.main.pixelRect;
            return (pixelRect.width / pixelRect.height > 1.4f);
        }

        public static bool IsLandscape(int width, int height)
        {
            return (width >= height);
        }

        public static bool IsPortrait(int width, int height)
        {
            return (width < height);
        }

        #endregion

        #region POSITION, RECT, AND SCREEN STUFF

        public static bool IsInRange(Transform t1, Transform t2, float range)
        {
            // Compares squared distances to skip the square root; range 3 tests against 9, and the
            // boundary counts as in range.
            return (t1.position - t2.position).sqrMagnitude <= range * range;
        }

        /// <summary>
        /// Grow a rectangle border in all directions
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="grow"></param>
        public static Rect GrowRect(Rect rect, float grow)
        {
            // Rect (0,0,10,10) grown by 2 becomes (-2,-2,14,14); a negative grow shrinks it.
            Rect newRect = new Rect(rect);
            newRect.xMin -= grow;
            newRect.yMin -= grow;
            newRect.xMax += grow;
            newRect.yMax += grow;
            return newRect;
        }

        public static bool RectIntersects(Rect rect1, Rect rect2)
        {
            // Strict comparisons: rects that only share an edge do not intersect.
            return rect2.x < rect1.x + rect1.width && rect2.y < rect1.y + rect1.height 
                   && rect2.x + rect2.width > rect1.x && rect2.y + rect2.height > rect1.y;
        }


        /// <summary>
        /// True when checkRect lies inside mainRect, shared edges included. Any negative size, or a
        /// check rect with zero width or height, returns false.
        /// </summary>
        public static bool RectContains(Rect mainRect, Rect checkRect)
        {
            float r1w = mainRect.width;
            float r1h = mainRect.height;
            float r2x = checkRect.x;
            float r2y = checkRect.y;
            float r2w = checkRect.width;
            float r2h = checkRect.height;

            if (r1w < 0 || r1h < 0 || r2w < 0 || r2h < 0)
                return false;

            float r1x = mainRect.x;
            float r1y = mainRect.y;
            if (r2x < r1x || r2y < r1y)
                return false;

            r1w += r1x;
            r2w += r2x;
            // Main width is non-negative here, so r1w >= r1x always holds and this
            // zero-width branch always returns false.
            if (r2w <= r2x)
            {
                if (r1w >= r1x || r2w > r1w)
                    return false;
            }
            else
            {
                if (r1w >= r1x && r2w > r1w)
                    return false;
            }

            r1h += r1y;
            r2h += r2y;

            if (r2h <= r2y)
            {
                if (r1h >= r1y || r2h > r1h)
                    return false;
            }
            else
            {
                if (r1h >= r1y && r2h > r1h)
                    return false;
            }

            return true;
        }

        public static bool LayerMaskCheck(int layer, LayerMask layerMask)
        {
            // Layer 8 tests bit 1 << 8 (256) of the mask.
            return !((1 << layer & layerMask.value) == 0);
        }

        public static bool HasLayer(this LayerMask value, int layer)
        {
            return ((1 << layer & value.value) != 0);
        }

        #endregion

        #region OTHER

        /// <summary>
        /// like String.IsNullOrEmpty()
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this String value)
        {
            return String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Checks that a selectable and is interactable and its gameObject is active and enabled.
        /// </summary>
        /// <param name="selectable"></param>
        /// <returns></returns>
        public static bool IsEnabledAndInteractable(this Selectable selectable)
        {
            return selectable.isActiveAndEnabled && selectable.interactable;
        }

        /// <summary>
        /// like !String.IsNullOrEmpty()
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNotEmpty(this String value)
        {
            return !String.IsNullOrEmpty(value);
        }


        /// <summary>
        /// Returns the highest value from any enum that is currently in it.
        /// </summary>
        /// <typeparam name="EnumType"></typeparam>
        /// <returns></returns>
        public static EnumType HighestValueInEnum<EnumType>() where EnumType : IComparable
        {
            // Compares by value, so declaration order does not matter; an enum with no members
            // throws on GetValue(0).
            Array enumValues = Enum.GetValues(typeof(EnumType));

            EnumType highestValue = (EnumType)enumValues.GetValue(0);

            for (int i = 0; i < enumValues.Length; i++)
            {
                if (((IComparable)enumValues.GetValue(i)).CompareTo(highestValue) > 0)
                    highestValue = (EnumType)enumValues.GetValue(i);
            }
            return highestValue;
        }


        public static string TimeString_M_SS(float seconds)
        {
            // 125.7 seconds gives 2 minutes and 5 seconds, printed as 2:05; fractions are
            // truncated.
            int minutes = (int)seconds / 60;
            seconds = (int)seconds % 60;
            int seconds_end = (int)seconds % 10;
            int seconds_start = (int)seconds / 10;

            return String.Format("{0}:{1}{2}", minutes, seconds_start, seconds_end);
        }

        public static bool IsVisible(Camera camera, Vector3 worldPosition)
        {
            // If clip panes are the same, return false (otherwise viewport mapping will fail)
            var nearDistancePosition = camera.transform.position + camera.transform.forward * camera.nearClipPlane;
            var farDistancePosition = camera.transform.position + camera.transform.forward * camera.farClipPlane;
            if (Vector3.Distance(nearDistancePosition, farDistancePosition) == 0f)
                return false;

            // Clip panes are different, it is safe to call WorldToViewPort
            // If the object is behind the camera, return false
            if (Vector3.Dot(worldPosition - nearDistancePosition, camera.transform.forward) <= 0)
                return false;

            var screenPos = camera.WorldToViewportPoint(worldPosition);
            // The object is visible if 0 <= screenPos.x <= 1 and 0 <= screenPos.y <= 1
            return (screenPos.x >= 0 && screenPos.x <= 1 && screenPos.y >= 0 && screenPos.y <= 1);
        }

        public static bool IsVisible(Camera camera, Rect rect)
        {
            // Only the min and max corners are tested, with z = 0 from the Vector2 conversion.
            return (IsVisible(camera, rect.min) && IsVisible(camera, rect.max));
        }

        /// <summary>
        /// Link to me: https://forum.unity3d.com/threads/change-layer-of-object-and-its-children.10091/
        /// </summary>
        /// <param name="go"></param>
        /// <param name="layer"></param>
        public static void SetLayer(GameObject go, int layer)
        {
            // Recurses through every descendant, not just direct children.
            go.layer = layer;
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                SetLayer(t.GetChild(i).gameObject, layer);
            }
        }

        public static bool IsPrefab(GameObject go)
        {
            if (Application.isEditor && !Application.isPlaying) throw new InvalidOperationException("Method is only allowed in PlayMode: IsPrefab");
            // Objects not in a loaded scene, such as prefab assets, report a negative buildIndex.
            return go.scene.buildIndex < 0;
        }

        public static float GetPhysicalScreenSize()
        {
            // Diagonal in inches: 1080x1920 at 480 dpi gives about 2203 / 480 ≈ 4.6.
            return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / GetScreenDPI();
        }

        public static float GetScreenDPI()
        {
            float dpi = Screen.dpi;

            // Screen.dpi is 0 when Unity cannot tell; the fallback averages Android's xdpi and
            // ydpi.
            if (dpi > 0f) return dpi;

            //The idea of the code below is calculate ScreenDPI bt myself. (from http://answers.unity3d.com/answers/335714/view.html)
            var actualClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var actualActivity = actualClass.GetStatic<AndroidJavaObject>("currentActivity");
            var metrics = new AndroidJavaObject("android.util.DisplayMetrics");
            actualActivity.Call<AndroidJavaObject>("getWindowManager").Call<AndroidJavaObject>("getDefaultDisplay")
                .Call("getMetrics", metrics);
            float xdpi = metrics.Get<float>("xdpi");
            float ydpi = metrics.Get<float>("ydpi");
            return (xdpi + ydpi) * 0.5f;
        }

        #endregion
    }
}
