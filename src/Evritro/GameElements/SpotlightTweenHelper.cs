using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace Evritro.GameElements
{
  public static class SpotlightTweenHelper
  {
    /// <summary>
    /// Sets the light as the tween target so DOKill on the light also stops this tween.
    /// </summary>
    public static Tweener DOSpotAngle(this Light target, float endValue, float duration)
    {
      return TweenSettingsExtensions.SetTarget<TweenerCore<float, float, FloatOptions>>(DOTween.To((DOGetter<float>) (() => target.spotAngle), (DOSetter<float>) (x => target.spotAngle = x), endValue, duration), (object) target);
    }
  }
}
