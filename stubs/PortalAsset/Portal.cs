// Stand-in for the Portal asset's Portal and Dimension (global namespace): the portal keeps its two
// dimensions and which one is current, and switches them when the viewer walks through its frame.
using UnityEngine;

public class Portal : MonoBehaviour
{
    public Dimension dimension1;
    public Dimension dimension2;

    /// <summary>Width and height of the frame, centred on the portal's position in its local x/y plane.</summary>
    [SerializeField] private Vector2 frameSize = new Vector2(2f, 4f);

    private bool hitDetectionEnabled = true;
    private float? viewerSide;

    /// <summary>False while dimension1 is the current one, true while dimension2 is.</summary>
    public bool dimensionSwitched { get; private set; }

    public void SwitchDimensions() => dimensionSwitched = !dimensionSwitched;

    /// <summary>While off, passing through the frame switches nothing.</summary>
    public void EnableHitDetection(bool enable)
    {
        hitDetectionEnabled = enable;
        viewerSide = null;
    }

    private void OnEnable() => viewerSide = null;

    /// <summary>Switches the dimensions when the viewer (Camera.main) has crossed the frame's plane
    /// (local z = 0) inside the frame since the last frame, whether the viewer or the portal moved.</summary>
    private void Update()
    {
        var viewer = Camera.main;
        if (!hitDetectionEnabled || !viewer) return;
        var local = Quaternion.Inverse(transform.rotation) * (viewer.transform.position - transform.position);
        float side = Mathf.Sign(local.z);
        if (viewerSide.HasValue && side != viewerSide.Value
            && Mathf.Abs(local.x) <= frameSize.x / 2f && Mathf.Abs(local.y) <= frameSize.y / 2f)
        {
            SwitchDimensions();
        }
        viewerSide = side;
    }
}

public class Dimension : MonoBehaviour
{
    /// <summary>The layer this dimension's objects are rendered on.</summary>
    public int layer;
}
