// Stand-in for DOTween's shortcuts on engine types: Transform, Component, CanvasGroup, RectTransform.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>
        /// DOTween's move shortcuts also take a snapping argument, which these stubs lack.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
            => TweenEngine.Vector(target, duration, () => target.position, v => target.position = v, endValue);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration)
            => TweenEngine.Float<Vector3, Vector3, VectorOptions>(target, duration, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => TweenEngine.Vector(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
            => TweenEngine.Float<Vector3, Vector3, VectorOptions>(target, duration, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration)
            => TweenEngine.Float<Vector3, Vector3, VectorOptions>(target, duration, () => target.localPosition.z, z => { var p = target.localPosition; p.z = z; target.localPosition = p; }, endValue);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => TweenEngine.Vector(target, duration, () => target.localScale, v => target.localScale = v, Vector3.one * endValue);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        /// <summary>Fast: the short way to the end angles; FastBeyond360: angle by angle, past 360;
        /// the Add modes turn by the given angles about local or world axes. Speed is degrees per second.</summary>
        private static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode)
            => TweenEngine.Make<Quaternion, Vector3, QuaternionOptions>(target, duration, () =>
            {
                Quaternion s = get(), e = Quaternion.Euler(end);
                Vector3 startAngles = s.eulerAngles;
                switch (mode)
                {
                    case RotateMode.FastBeyond360: return (t => set(Quaternion.Euler(Vector3.LerpUnclamped(startAngles, end, t))), (end - startAngles).magnitude);
                    case RotateMode.LocalAxisAdd: return (t => set(s * Quaternion.Euler(end * t)), end.magnitude);
                    case RotateMode.WorldAxisAdd: return (t => set(Quaternion.Euler(end * t) * s), end.magnitude);
                    default: return (t => set(Quaternion.SlerpUnclamped(s, e, t)), Quaternion.Angle(s, e));
                }
            });

        /// <summary>Turns to face a point (read when the tween starts); AxisConstraint.Y turns about Y only.</summary>
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint)
            => TweenEngine.Make<Quaternion, Vector3, QuaternionOptions>(target, duration, () =>
            {
                var s = target.rotation;
                var look = towards - target.position;
                var e = look == Vector3.zero ? s : Quaternion.LookRotation(look);
                if (axisConstraint == AxisConstraint.Y) e = Quaternion.Euler(s.eulerAngles.x, e.eulerAngles.y, s.eulerAngles.z);
                return (t => target.rotation = Quaternion.SlerpUnclamped(s, e, t), Quaternion.Angle(s, e));
            });

        /// <summary>
        /// The pathMode argument is ignored here; in DOTween it sets how the path is oriented when
        /// look-at options are used.
        /// </summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            var p = new Path(pathType, path, resolution);
            return TweenEngine.Make<Vector3, Path, PathOptions>(target, duration, () => (t => target.position = p.At(t), p.Build(target.position)));
        }

        /// <summary>Moves to the end position in the given number of hops of the given height; the
        /// Sequence's ease runs the whole jump.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int jumps = Math.Max(numJumps, 1);
            var jump = TweenEngine.Make<Vector3, Vector3, VectorOptions>(target, duration, () =>
            {
                var s = target.position;
                return (t =>
                {
                    float hop = t * jumps - Mathf.Floor(t * jumps);
                    target.position = Vector3.LerpUnclamped(s, endValue, t) + Vector3.up * (jumpPower * 4f * hop * (1f - hop));
                }, Vector3.Distance(s, endValue));
            }).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump).SetTarget(target);
        }

        /// <summary>Shakes the scale about its start, ten random shakes a second fading to nothing.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength)
            => TweenEngine.Make<Vector3, Vector3, VectorOptions>(target, duration, () =>
            {
                var s = target.localScale;
                // The shake count and fade-out are fixed here; DOTween's DOShakeScale also takes
                // vibrato, randomness and fadeOut arguments.
                int n = Math.Max(2, (int)(10f * duration));
                var shakes = new Vector3[n + 1];
                for (int i = 1; i < n; i++) shakes[i] = UnityEngine.Random.insideUnitSphere * (strength * (1f - i / (float)n));
                return (t =>
                {
                    float f = Mathf.Clamp01(t) * n;
                    int i = Math.Min((int)f, n - 1);
                    target.localScale = s + Vector3.LerpUnclamped(shakes[i], shakes[i + 1], f - i);
                }, 0f);
            }).SetEase(Ease.Linear);
    }

    public static partial class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => TweenEngine.Float<float, float, FloatOptions>(target, duration, () => target.alpha, a => target.alpha = a, endValue);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => TweenEngine.Make<Vector2, Vector2, VectorOptions>(target, duration, () =>
            {
                Vector2 s = target.anchoredPosition;
                return (t => target.anchoredPosition = s + (endValue - s) * t, Vector2.Distance(s, endValue));
            });
    }
}
