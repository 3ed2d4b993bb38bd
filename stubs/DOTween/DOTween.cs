// Stand-in for DOTween: tweens that really interpolate on the Engine frame loop (scaled time, or
// unscaled with SetUpdate(true)), the eases the game uses, Sequences (Append, Join, Insert,
// AppendInterval, AppendCallback), OnUpdate/OnComplete, Kill and Duration, and the shortcut
// extensions the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, InQuad, OutQuad, InBack, OutBack }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal object m_target;
        internal float m_duration;
        internal float m_position;
        internal bool m_independentUpdate;
        internal bool m_killed;
        internal bool m_completed;
        internal bool m_started;
        internal bool m_inSequence;
        internal Ease m_ease = Ease.OutQuad;
        internal float m_overshoot = 1.70158f;
        internal TweenCallback m_onUpdate;
        internal TweenCallback m_onComplete;

        /// <summary>Moves the tween to a time in its span and applies the value there.</summary>
        internal abstract void Goto(float position);

        internal void Complete()
        {
            if (m_completed) return;
            m_completed = true;
            m_onComplete?.Invoke();
        }

        internal float Eased(float t)
        {
            t = Mathf.Clamp01(t);
            float s = m_overshoot;
            switch (m_ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return -t * (t - 2);
            }
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Interpolates one value between where it stood when the tween started and an end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> m_getter;
        private readonly Action<T> m_setter;
        private readonly T m_end;
        private readonly Func<T, T, float, T> m_lerp;
        private T m_start;

        public ValueTweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            m_getter = getter;
            m_setter = setter;
            m_end = end;
            m_duration = Math.Max(0f, duration);
            m_lerp = lerp;
        }

        internal override void Goto(float position)
        {
            if (!m_started)
            {
                m_started = true;
                m_start = m_getter();
            }
            m_position = Math.Min(position, m_duration);
            float t = m_duration <= 0f ? 1f : m_position / m_duration;
            try { m_setter(m_lerp(m_start, m_end, Eased(t))); }
            catch (NullReferenceException) { m_killed = true; return; }
            m_onUpdate?.Invoke();
            if (m_position >= m_duration) Complete();
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> m_items = new List<(float, Tween)>();
        private readonly List<(float at, TweenCallback callback)> m_callbacks = new List<(float, TweenCallback)>();
        private float m_lastStart;
        private int m_callbacksDone;

        internal void Add(float at, Tween tween)
        {
            if (tween == null) return;
            DOTween.s_active.Remove(tween);
            tween.m_inSequence = true;
            m_items.Add((at, tween));
            m_duration = Math.Max(m_duration, at + tween.m_duration);
        }

        internal void Append(Tween tween) { m_lastStart = m_duration; Add(m_duration, tween); }
        internal void Join(Tween tween) => Add(m_lastStart, tween);
        internal void AppendInterval(float interval) { m_lastStart = m_duration; m_duration += interval; }
        internal void AppendCallback(TweenCallback callback) => m_callbacks.Add((m_duration, callback));

        internal override void Goto(float position)
        {
            m_started = true;
            m_position = Math.Min(position, m_duration);
            // At its end a sequence leaves each of its tweens at its own end, however the times round.
            bool end = m_position >= m_duration;
            foreach (var (at, tween) in m_items.ToArray())
            {
                if (m_position >= at && !tween.m_killed && !tween.m_completed) tween.Goto(end ? tween.m_duration : m_position - at);
            }
            m_callbacks.Sort((a, b) => a.at.CompareTo(b.at));
            while (m_callbacksDone < m_callbacks.Count && m_callbacks[m_callbacksDone].at <= m_position && !m_killed)
            {
                m_callbacks[m_callbacksDone++].callback?.Invoke();
            }
            m_onUpdate?.Invoke();
            if (m_position >= m_duration) Complete();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_active = new List<Tween>();

        static DOTween()
        {
            Engine.s_tweenTick = Update;
            Engine.s_onReset += () => s_active.Clear();
        }

        public static Sequence Sequence() => Register(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Register(new ValueTweener<float>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Register(new ValueTweener<Vector3>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t));

        internal static T Register<T>(T tween) where T : Tween
        {
            s_active.Add(tween);
            return tween;
        }

        internal static Tweener Make<T>(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            var tween = new ValueTweener<T>(getter, setter, end, duration, lerp) { m_target = target };
            return Register(tween);
        }

        private static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var tween in s_active.ToArray())
            {
                if (tween.m_killed || tween.m_inSequence) continue;
                tween.Goto(tween.m_position + (tween.m_independentUpdate ? unscaledDeltaTime : deltaTime));
                if (tween.m_completed) tween.m_killed = true;
            }
            s_active.RemoveAll(t => t.m_killed || t.m_inSequence);
        }

        internal static int KillTarget(object target, bool complete)
        {
            int count = 0;
            foreach (var tween in s_active.ToArray())
            {
                if (tween.m_killed || !ReferenceEquals(tween.m_target, target)) continue;
                tween.Kill(complete);
                count++;
            }
            return count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) { s.Append(t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Join(t); return s; }
        /// <summary>
        /// Add leaves m_lastStart alone, so a Join after this Insert starts where the last Append
        /// or AppendInterval began. In DOTween, Insert also moves the join point, so a following
        /// Join starts at atPosition.
        /// </summary>
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.AppendInterval(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AppendCallback(callback); return s; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.m_onUpdate = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.m_ease = ease; t.m_overshoot = overshoot; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.m_independentUpdate = isIndependentUpdate; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// This does nothing in this stub; a tween runs from the frame it is made and cannot be
        /// paused. In DOTween, Play starts or resumes a paused tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;

        /// <summary>
        /// includeLoops is ignored because this stub has no loops. The value is always the length
        /// of one run, where DOTween multiplies it by the loop count when includeLoops is true.
        /// </summary>
        public static float Duration(this Tween t, bool includeLoops = true) => t.m_duration;

        /// <summary>Jumps the tween to its end, firing its callbacks, and kills it.</summary>
        public static void Complete(this Tween t, bool withCallbacks) => t.Kill(true);

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.m_killed) return;
            if (complete) t.Goto(t.m_duration);
            t.m_killed = true;
        }
    }
}
