// Stand-in for DOTween's tweens (Tween, Tweener, TweenerCore, Sequence), their settings and controls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        /// <summary>
        /// The id and target are internal here; DOTween exposes them as the public fields id and
        /// target.
        /// </summary>
        internal object m_Id, m_Target;
        internal float m_Delay, m_Position;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease;
        internal AnimationCurve m_Curve;
        internal bool m_SpeedBased, m_Unscaled, m_Playing = true, m_Active = true, m_Started, m_Completed;
        internal Sequence m_Parent;
        internal TweenCallback m_OnStart, m_OnUpdate, m_OnComplete;
        internal readonly int m_CreatedFrame = World.Frame;

        internal Tween() => TweenEngine.Add(this);

        /// <summary>One loop, in seconds.</summary>
        internal abstract float Duration { get; }
        /// <summary>Delay and every loop; infinite loops count once inside a Sequence.</summary>
        internal float FullDuration => m_Delay + Duration * Math.Max(m_Loops, 1);
        internal bool TargetGone => m_Target is UnityEngine.Object o && o.m_Destroyed;

        internal virtual void Startup() { }
        /// <summary>Shows the given loop at progress t (0..1, already turned back on a yoyo's way home).</summary>
        internal abstract void Render(int loop, float t);
        /// <summary>Puts what the tween drives back at its start.</summary>
        internal abstract void Reset();

        internal float Eased(float t) => m_Curve != null ? Easing.Curve(m_Curve, t) : Easing.Evaluate(m_Ease, t);

        /// <summary>Goes to the given time (delay included), starting the tween when its delay is over.</summary>
        internal void MoveTo(float position)
        {
            m_Position = position;
            if (position < m_Delay) return;
            if (!m_Started)
            {
                m_Started = true;
                Startup();
                m_OnStart?.Invoke();
                if (!m_Active) return;
            }
            float duration = Duration, elapsed = position - m_Delay;
            int loops = m_Parent != null && m_Loops < 0 ? 1 : m_Loops;
            bool done = loops >= 0 && (duration <= 0f || elapsed >= duration * loops);
            int loop = done ? loops - 1 : (int)(elapsed / duration);
            float t = done ? 1f : elapsed / duration - loop;
            Render(loop, m_LoopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - t : t);
            if (!m_Active) return;
            m_OnUpdate?.Invoke();
            if (done && m_Active && !m_Completed)
            {
                m_Completed = true;
                m_OnComplete?.Invoke();
            }
        }

        internal void Advance(float deltaTime)
        {
            MoveTo(m_Position + deltaTime);
            // This stub always kills a completed root tween; DOTween does so only while autoKill
            // is on, which is its default.
            if (m_Completed) DoKill(false);
        }

        internal void Rewind()
        {
            if (m_Started) Reset();
            m_Position = 0f;
            m_Completed = false;
        }

        /// <summary>Kills a root tween, first sending it to its end when asked (not with infinite loops).</summary>
        internal void DoKill(bool complete)
        {
            if (!m_Active || m_Parent != null) return;
            if (complete && m_Loops >= 0 && !m_Completed) MoveTo(float.MaxValue);
            if (!m_Active) return;
            Deactivate();
            TweenEngine.Remove(this);
        }

        internal virtual void Deactivate()
        {
            m_Active = false;
            m_Playing = false;
        }
    }

    public abstract class Tweener : Tween
    {
        internal float m_Duration;
        internal Func<(Action<float> apply, float distance)> m_Startup;
        private Action<float> m_Apply;

        internal override float Duration => m_Duration;

        internal override void Startup()
        {
            var (apply, distance) = m_Startup();
            m_Apply = apply;
            // Speed-based: the duration given was units per second (not inside a Sequence).
            if (m_SpeedBased && m_Parent == null) m_Duration = m_Duration > 0f ? distance / m_Duration : 0f;
        }

        internal override void Render(int loop, float t) => m_Apply(Eased(t));
        internal override void Reset() => m_Apply(Eased(0f));
    }
}

namespace DG.Tweening.Core
{
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        /// <summary>
        /// This stub keeps none of DOTween's public TweenerCore fields, such as startValue,
        /// endValue, getter and setter.
        /// </summary>
        internal TweenerCore() { }
    }
}

namespace DG.Tweening
{
    /// <summary>Tweens and callbacks placed on one timeline; a Sequence eases linearly unless set.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween, TweenCallback callback)> m_Items = new List<(float, Tween, TweenCallback)>();
        private float m_Duration, m_LastInsert, m_Seek = -1f;
        private int m_Loop;

        internal Sequence() => m_Ease = Ease.Linear;

        internal override float Duration => m_Duration;

        private bool CanAdd(Tween t) => m_Active && !m_Started && (t == null || t != this && t.m_Active && !t.m_Started && t.m_Parent == null);

        /// <summary>
        /// Insert is private here; DOTween's Sequence also offers a public Insert(atPosition,
        /// tween).
        /// </summary>
        private Sequence Insert(float at, Tween tween, TweenCallback callback)
        {
            if (!CanAdd(tween)) return this;
            if (tween != null)
            {
                tween.m_Parent = this;
                TweenEngine.Remove(tween);
            }
            int i = 0;
            while (i < m_Items.Count && m_Items[i].at <= at) i++;
            m_Items.Insert(i, (at, tween, callback));
            m_LastInsert = at;
            m_Duration = Math.Max(m_Duration, at + (tween?.FullDuration ?? 0f));
            return this;
        }

        public Sequence Append(Tween t) => t == null ? this : Insert(m_Duration, t, null);
        public Sequence Join(Tween t) => t == null ? this : Insert(m_LastInsert, t, null);

        public Sequence Prepend(Tween t)
        {
            if (t == null || !CanAdd(t)) return this;
            float shift = t.FullDuration;
            for (int i = 0; i < m_Items.Count; i++) m_Items[i] = (m_Items[i].at + shift, m_Items[i].tween, m_Items[i].callback);
            m_Duration += shift;
            return Insert(0f, t, null);
        }

        public Sequence AppendCallback(TweenCallback callback) => Insert(m_Duration, null, callback);
        public Sequence InsertCallback(float atPosition, TweenCallback callback) => Insert(atPosition, null, callback);

        public Sequence AppendInterval(float interval)
        {
            if (!CanAdd(null)) return this;
            m_LastInsert = m_Duration;
            m_Duration += interval;
            return this;
        }

        internal override void Render(int loop, float t)
        {
            m_Loop = Math.Min(m_Loop, loop);
            while (m_Loop < loop)
            {
                Seek(m_LoopType == LoopType.Yoyo && m_Loop % 2 == 1 ? 0f : m_Duration);
                if (!m_Active) return;
                if (m_LoopType == LoopType.Restart) Reset();
                m_Loop++;
            }
            Seek(Eased(t) * m_Duration);
        }

        internal override void Reset()
        {
            for (int i = m_Items.Count - 1; i >= 0; i--) m_Items[i].tween?.Rewind();
            m_Seek = -1f;
        }

        /// <summary>Moves the timeline to a time: items passed going forward get their callbacks,
        /// nested tweens go to their own time. A callback may kill the sequence.</summary>
        private void Seek(float to)
        {
            float from = m_Seek;
            m_Seek = to;
            bool forward = to >= from;
            for (int n = 0; n < m_Items.Count && m_Active; n++)
            {
                var (at, tween, callback) = m_Items[forward ? n : m_Items.Count - 1 - n];
                if (tween == null)
                {
                    if (forward && from < at && at <= to) callback?.Invoke();
                }
                else if (!tween.TargetGone && (to >= at || tween.m_Started))
                {
                    float local = Mathf.Clamp(to - at, 0f, tween.FullDuration);
                    if (!tween.m_Started || local != tween.m_Position) tween.MoveTo(local);
                }
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var item in m_Items) item.tween?.Deactivate();
        }
    }

    /// <summary>What a coroutine yields to wait until the tween completes or is killed.</summary>
    internal sealed class TweenWait : YieldInstruction
    {
        private readonly Tween m_Tween;
        internal TweenWait(Tween tween) { m_Tween = tween; }
        internal override bool KeepWaiting => m_Tween.m_Active && !m_Tween.m_Completed;
    }

    /// <summary>
    /// Only these settings exist here; DOTween also has others, such as SetAutoKill, SetRelative
    /// and SetUpdate.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        private static T Set<T>(T t, Action<Tween> set) where T : Tween
        {
            if (t != null && t.m_Active) set(t);
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween => Set(t, x => { x.m_Ease = ease; x.m_Curve = null; });
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween => Set(t, x => x.m_Curve = animCurve);
        public static T SetLoops<T>(this T t, int loops) where T : Tween => Set(t, x => x.m_Loops = loops == 0 ? 1 : Math.Max(loops, -1));
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween => Set(t.SetLoops(loops), x => x.m_LoopType = loopType);
        public static T SetDelay<T>(this T t, float delay) where T : Tween => Set(t, x => { if (!x.m_Started) x.m_Delay = delay; });
        public static T SetId<T>(this T t, object id) where T : Tween => Set(t, x => x.m_Id = id);
        public static T SetTarget<T>(this T t, object target) where T : Tween => Set(t, x => x.m_Target = target);
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween => Set(t, x => { if (!x.m_Started) x.m_SpeedBased = isSpeedBased; });
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.m_OnStart = action);
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.m_OnUpdate = action);
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.m_OnComplete = action);
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween (a null or killed one is left alone); complete sends it to its end first.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.m_Active) t.m_Playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.m_Active) t.m_Playing = true;
            return t;
        }

        /// <summary>Sends the tween to a time past its delay; it plays on from there only when asked.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.m_Active || t.m_Parent != null) return;
            t.MoveTo(t.m_Delay + Math.Max(0f, to));
            t.m_Playing = andPlay;
            if (t.m_Completed) t.DoKill(false);
        }

        public static YieldInstruction WaitForCompletion(this Tween t) => t == null || !t.m_Active ? null : new TweenWait(t);
    }
}
