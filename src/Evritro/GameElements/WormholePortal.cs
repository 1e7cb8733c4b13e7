/*
 * Moves this object along local Z from 300 to 0.3 over 30 seconds, about 10 units per second, then
 * invokes OnWormholeReached. Every call first jumps back to 300.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements
{
  public class WormholePortal : MonoBehaviour
  {
    private Tweener tweenPosition;
    public Action OnWormholeReached;

    public void StartPortalMovement()
    {
      Debug.Log("Portal movement started.");
      this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, 300f);
      this.tweenPosition = this.transform.DOLocalMoveZ(0.3f, 30f).SetDelay(0.0f).OnComplete(() => this.OnWormholeReached());
    }
  }
}
