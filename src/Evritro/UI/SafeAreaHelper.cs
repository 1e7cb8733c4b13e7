/*
 * Exposes the screen's current safe area, in pixels, through one static property.
 */
using UnityEngine;

namespace Evritro.UI
{
    public static class SafeAreaHelper
    {
        public static Rect SafeArea => Screen.safeArea;
    }
}
