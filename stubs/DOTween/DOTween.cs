// Stand-in for DOTween's static API, enums, delegates, Color2, plug-in option markers and Path.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>Unset (a serialized field's default) eases as DOTween's default, OutQuad.</summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, OutCubic, InOutQuint, OutCirc, OutBack, InBounce }
    /// <summary>
    /// DOTween also has LoopType.Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    /// <summary>
    /// Only Full3D exists here; DOTween's PathMode also has Ignore, TopDown2D and Sidescroller2D.
    /// </summary>
    public enum PathMode { Full3D }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    /// <summary>
    /// Only Y is defined; DOTween's AxisConstraint also has None, X, Z and W, with Y at the same
    /// value 4.
    /// </summary>
    public enum AxisConstraint { Y = 4 }

    /// <summary>
    /// Only the two colours and the constructor are here; DOTween's Color2 also defines arithmetic
    /// operators.
    /// </summary>
    public struct Color2
    {
        public Color ca, cb;
        public Color2(Color ca, Color cb) { this.ca = ca; this.cb = cb; }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills every running tween whose target or id is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var found = TweenEngine.Find(targetOrId);
            foreach (var t in found) t.DoKill(complete);
            return found.Count;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenEngine.Float<float, float, FloatOptions>(null, duration, () => getter(), x => setter(x), endValue);
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => TweenEngine.Float<float, float, FloatOptions>(null, duration, () => from, x => onVirtualUpdate(x), to);

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence().AppendInterval(delay).OnComplete(callback);
            s.m_Unscaled = ignoreTimeScale;
            return s;
        }

        public static float EasedValue(float from, float to, float lifetimePercentage, AnimationCurve easeCurve)
            => from + (to - from) * Easing.Curve(easeCurve, lifetimePercentage);
    }

    /// <summary>The easing functions: progress 0..1 in, eased progress out.</summary>
    internal static class Easing
    {
        /// <summary>
        /// The OutBack overshoot is fixed at DOTween's default here; this stub has no SetEase
        /// overload that takes an overshoot, as DOTween's does.
        /// </summary>
        private const float Back = 1.70158f, HalfPi = Mathf.PI / 2f;

        internal static float Curve(AnimationCurve curve, float t)
            => curve == null || curve.length == 0 ? t : curve.Evaluate(t * curve.keys[curve.length - 1].time);

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPi);
                case Ease.OutSine: return Mathf.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.OutCubic: return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
                case Ease.InOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f + 16f * Mathf.Pow(t - 1f, 5f);
                case Ease.OutCirc: return Mathf.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.OutBack: return (t - 1f) * (t - 1f) * ((Back + 1f) * (t - 1f) + Back) + 1f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                default: return t * (2f - t);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }

    /// <summary>The tween driver: runs the live root tweens once a frame, after the Update pass.</summary>
    internal static class TweenEngine
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            // The world drops the step when it is emptied: the tweens of the old world go with it.
            if (World.TweenUpdate == null) { Tweens.Clear(); World.TweenUpdate = Step; }
            Tweens.Add(t);
        }

        internal static void Remove(Tween t) => Tweens.Remove(t);

        internal static List<Tween> Find(object targetOrId)
            => targetOrId == null ? new List<Tween>() : Tweens.Where(t => Same(t.m_Target, targetOrId) || Same(t.m_Id, targetOrId)).ToList();

        private static bool Same(object a, object b) => ReferenceEquals(a, b) || a != null && !(a is UnityEngine.Object) && a.Equals(b);

        private static void Step(float dt)
        {
            foreach (var t in Tweens.ToArray())
            {
                if (!t.m_Active || !t.m_Playing || t.m_Parent != null || t.m_CreatedFrame == World.Frame) continue;
                if (t.TargetGone) t.DoKill(false);
                else t.Advance(t.m_Unscaled ? Time.unscaledDeltaTime : dt);
            }
        }

        /// <summary>A tweener whose startup reads the start value and returns how to apply an eased
        /// progress, and the distance a speed-based tween covers.</summary>
        internal static TweenerCore<T1, T2, TOptions> Make<T1, T2, TOptions>(object target, float duration, Func<(Action<float> apply, float distance)> startup)
            where TOptions : struct
            => new TweenerCore<T1, T2, TOptions> { m_Target = target, m_Duration = duration, m_Startup = startup };

        internal static TweenerCore<T1, T2, TOptions> Float<T1, T2, TOptions>(object target, float duration, Func<float> get, Action<float> set, float end)
            where TOptions : struct
            => Make<T1, T2, TOptions>(target, duration, () =>
            {
                float s = get();
                return (t => set(Mathf.LerpUnclamped(s, end, t)), Math.Abs(end - s));
            });

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
            => Make<Vector3, Vector3, VectorOptions>(target, duration, () =>
            {
                var s = get();
                return (t => set(Vector3.LerpUnclamped(s, end, t)), Vector3.Distance(s, end));
            });

        internal static TweenerCore<Color, Color, ColorOptions> Color(object target, float duration, Func<Color> get, Action<Color> set, Color end)
            => Make<Color, Color, ColorOptions>(target, duration, () =>
            {
                var s = get();
                return (t => set(UnityEngine.Color.LerpUnclamped(s, end, t)), ((Vector4)end - (Vector4)s).magnitude);
            });
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These structs carry no settings here; DOTween's option structs hold plug-in settings, such
    /// as snapping in FloatOptions.
    /// </summary>
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct QuaternionOptions { }
    public struct ColorOptions { }
    public struct PathOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>A path through waypoints from the tween's start position, walked at even speed.</summary>
    public class Path
    {
        private readonly PathType m_Type;
        private readonly Vector3[] m_Waypoints;
        private readonly int m_Resolution;
        private Vector3[] m_Points;
        private float[] m_Lengths;

        internal Path(PathType type, Vector3[] waypoints, int resolution)
        {
            m_Type = type;
            m_Waypoints = waypoints;
            m_Resolution = Math.Max(1, resolution);
        }

        /// <summary>Lays the path out from the start position; returns its length.</summary>
        internal float Build(Vector3 start)
        {
            var p = new[] { start }.Concat(m_Waypoints).ToArray();
            var points = new List<Vector3> { start };
            for (int i = 0; i + 1 < p.Length; i++)
            {
                if (m_Type == PathType.Linear) { points.Add(p[i + 1]); continue; }
                Vector3 a = p[Math.Max(i - 1, 0)], b = p[i], c = p[i + 1], d = p[Math.Min(i + 2, p.Length - 1)];
                for (int s = 1; s <= m_Resolution; s++)
                {
                    float t = s / (float)m_Resolution, t2 = t * t, t3 = t2 * t;
                    points.Add(0.5f * (2f * b + (c - a) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (3f * b - a - 3f * c + d) * t3));
                }
            }
            m_Points = points.ToArray();
            m_Lengths = new float[m_Points.Length];
            for (int i = 1; i < m_Points.Length; i++) m_Lengths[i] = m_Lengths[i - 1] + Vector3.Distance(m_Points[i - 1], m_Points[i]);
            return m_Lengths[m_Lengths.Length - 1];
        }

        internal Vector3 At(float percentage)
        {
            float total = m_Lengths[m_Lengths.Length - 1], d = Mathf.Clamp01(percentage) * total;
            if (total <= 0f) return m_Points[m_Points.Length - 1];
            int i = 1;
            while (i < m_Lengths.Length - 1 && m_Lengths[i] < d) i++;
            float seg = m_Lengths[i] - m_Lengths[i - 1];
            return Vector3.LerpUnclamped(m_Points[i - 1], m_Points[i], seg > 0f ? (d - m_Lengths[i - 1]) / seg : 1f);
        }
    }
}
