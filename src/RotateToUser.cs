/*
 * Turns InputTransform to face whatever transform the rotate event passes, subscribing in Start
 * and unsubscribing in OnDestroy; events raised while the component is inactive or disabled are
 * ignored.
 */
using UnityEngine;
using Temple.GameEvents;

public class RotateToUser : MonoBehaviour
{
    Camera testCamera;
    [SerializeField]
    Transform InputTransform;

    [SerializeField]
    private GameEventTransform _RaiseRotate;


    // Start is called before the first frame update
    void Start()
    {
        _RaiseRotate.AddAction(this, OnRaiseRotate);
    }

    void OnRaiseRotate(Object sender, Transform target)
    {
        if (!isActiveAndEnabled) { return; }
        InputTransform.LookAt(target);
    }

    private void OnDestroy()
    {
        _RaiseRotate.RemoveAction(this, OnRaiseRotate);
    }
}
