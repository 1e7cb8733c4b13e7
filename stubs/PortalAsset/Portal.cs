// Stand-in for the Portal asset's Portal and Dimension (global namespace): plain, the portal keeps
// its two dimensions, which one is current (dimensionSwitched) and whether hit detection is on.
using UnityEngine;

public class Portal : MonoBehaviour
{
    public Dimension dimension1;
    public Dimension dimension2;
    private bool hitDetectionEnabled;

    /// <summary>False while dimension1 is the current one, true while dimension2 is.</summary>
    public bool dimensionSwitched { get; private set; }

    public void SwitchDimensions() => dimensionSwitched = !dimensionSwitched;

    public void EnableHitDetection(bool enable) => hitDetectionEnabled = enable;
}

public class Dimension : MonoBehaviour
{
    /// <summary>The layer this dimension's objects are rendered on.</summary>
    public int layer;
}
