/*
 * Holds tunable cave values in a ScriptableObject asset created from the menu entry below: the
 * rock count, the rock float and gaze curves, and the light-burst intensity and colours.
 */
using UnityEngine;

namespace Evritro.GameElements
{
    [CreateAssetMenu(menuName = "Evritro AR/CaveSettings")]
    public class CaveSettings : ScriptableObject
    {
        [Header("Rocks")] public int RockCount = 3;

        public AnimationCurve RockFloatCurve = AnimationCurve.EaseInOut(0, 1, 0, 1);

        [Header("Gaze")] public AnimationCurve GazeCurve = AnimationCurve.EaseInOut(0, 1, 0, 1);

        [Header("LightBursts")] public float BurstLightIntensity = 6;

        public Color GlyphLightColor = Color.magenta;

        public Color BeamLightColor = Color.blue;
    }
}
