// Stand-in for the Nice Vibrations plugin (MoreMountains.NiceVibrations): a haptic is written to the log.
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact, RigidImpact, SoftImpact, None }

    public static class MMVibrationManager
    {
        public static void Haptic(HapticTypes type) => Debug.Write("Haptic", type);
    }
}
