/*
 * Extension that tweens a Light's spot angle and tags it with the light, so light.DOKill() stops
 * it too.
 */
using DG.Tweening;
using UnityEngine;

namespace Evritro.GameElements
{
  public static class SpotlightTweenHelper
  {
    public static Tweener DOSpotAngle(this Light target, float endValue, float duration)
    {
      return DOTween.To(() => target.spotAngle, x => target.spotAngle = x, endValue, duration).SetTarget(target);
    }
  }
}
