// Stand-in for DOTween's shortcuts on Light, Material, LineRenderer, UI Graphic and AudioSource.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        public static TweenerCore<float, float, FloatOptions> DOIntensity(this Light target, float endValue, float duration)
            => TweenEngine.Float<float, float, FloatOptions>(target, duration, () => target.intensity, x => target.intensity = x, endValue);

        public static TweenerCore<float, float, FloatOptions> DOShadowStrength(this Light target, float endValue, float duration)
            => TweenEngine.Float<float, float, FloatOptions>(target, duration, () => target.shadowStrength, x => target.shadowStrength = x, endValue);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration)
            => TweenEngine.Color(target, duration, () => target.color, c => target.color = c, endValue);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration)
            => TweenEngine.Color(target, duration, () => target.color, c => target.color = c, endValue);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration)
            => TweenEngine.Color(target, duration, () => target.GetColor(property), c => target.SetColor(property, c), endValue);

        /// <summary>Tweens only the alpha of a colour property.</summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, string property, float duration)
            => TweenEngine.Float<Color, Color, ColorOptions>(target, duration, () => target.GetColor(property).a,
                a => { var c = target.GetColor(property); c.a = a; target.SetColor(property, c); }, endValue);

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
            => TweenEngine.Float<float, float, FloatOptions>(target, duration, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue);

        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>Tweens both line colours from the given start pair to the end pair.</summary>
        public static TweenerCore<Color2, Color2, ColorOptions> DOColor(this LineRenderer target, Color2 startValue, Color2 endValue, float duration)
            => TweenEngine.Make<Color2, Color2, ColorOptions>(target, duration, () => (t =>
            {
                target.startColor = Color.LerpUnclamped(startValue.ca, endValue.ca, t);
                target.endColor = Color.LerpUnclamped(startValue.cb, endValue.cb, t);
            }, ((Vector4)endValue.ca - (Vector4)startValue.ca).magnitude));
    }

    public static partial class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => TweenEngine.Color(target, duration, () => target.color, c => target.color = c, endValue);
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => TweenEngine.Float<float, float, FloatOptions>(target, duration, () => target.volume, v => target.volume = v, Mathf.Clamp01(endValue));
    }
}
