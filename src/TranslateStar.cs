/*
 * Draws the comet's path as a two-point line, subscribing to three events in Start and
 * unsubscribing in OnDestroy. The current- and target-transform events each store one point when
 * they arrive. The translate event then copies both points into the LineRenderer, so it must come
 * after the other two for the line to show the new path.
 */
using DG.Tweening;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;


public class TranslateStar : MonoBehaviour
{
    [SerializeField]
   public  LineRenderer lr;
    [SerializeField]
    GameEventTransform _OnCurrentTransform;
    [SerializeField]
    GameEventTransform _OnTargetTransform;
    [SerializeField]
    GameEvent _TranslateComet;
    Vector3 currentPos;
    Vector3 targetPos;
    Vector3[] positions;
    // Start is called before the first frame update
    void Start()
    {
        _OnCurrentTransform.AddAction(this, OnCurrentTransform);
        _OnTargetTransform.AddAction(this, OnTargetTransform);
        _TranslateComet.AddAction(this, OnTranslateComet);

        currentPos = new Vector3();
        targetPos = new Vector3();
        positions = new Vector3[] { currentPos, targetPos };
    }
    private void OnDestroy()
    {
        ClearEvents();
    }

    void OnCurrentTransform(Object sender, Transform arg)
    {
       
        // The incoming position goes through this object's TransformPoint, so it is treated as
        // local to this object; the target handler does the same.
        currentPos = this.transform.TransformPoint(arg.position);
    }
    void OnTargetTransform(Object sender, Transform arg)
    {
       
        targetPos = this.transform.TransformPoint(arg.position);
    }
    void OnTranslateComet(Object sender)
    {
        positions[0] = currentPos;
        positions[1] = targetPos;
        lr.SetPositions(positions);
    }
    void ClearEvents()
    {
        _OnCurrentTransform.RemoveAction(this, OnCurrentTransform);
        _OnTargetTransform.RemoveAction(this, OnTargetTransform);
        _TranslateComet.RemoveAction(this, OnTranslateComet);
    }
}
