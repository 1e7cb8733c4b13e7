/*
 * Rotates this object by left-mouse drag: vertical drag turns it about X, horizontal drag about Y.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private Vector2 _mouseOld;

    void Start() {
        _mouseOld = Input.mousePosition;
    }

    void Update()
    {
        var mp = Input.mousePosition;
        if (Input.GetMouseButton(0)) {
            Vector3 delta = new(mp.y - _mouseOld.y, mp.x - _mouseOld.x, 0);
            if (delta.magnitude > 0) {
                // Caps the drag vector at length 10, so one frame rotates at most 2 degrees.
                delta *= (1f/delta.magnitude) * Mathf.Min(delta.magnitude, 10);
                transform.Rotate(delta * 0.2f);
            }
        }

        _mouseOld = Input.mousePosition;
    }
}
