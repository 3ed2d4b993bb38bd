// Stand-in for UnityEngine.MonoBehaviour: coroutines (yield null, WaitForSeconds, nested
// IEnumerators, Coroutine) and Invoke/InvokeRepeating, all stepped by the Engine frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enableSent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) { if (coroutine != null) coroutine.m_done = true; }

        public void StopAllCoroutines()
        {
            foreach (var c in Engine.s_coroutines) if (c.m_owner == this) c.m_done = true;
        }

        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddInvoke(methodName, time, repeatRate);

        private void AddInvoke(string methodName, float time, float repeatRate)
        {
            var method = FindMethod(GetType(), methodName);
            if (method == null) { Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called."); return; }
            Engine.s_invokes.Add(new Engine.InvokeEntry { owner = this, name = methodName, method = method, due = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke(string methodName) => Engine.s_invokes.RemoveAll(i => i.owner == this && i.name == methodName);

        public void CancelInvoke() => Engine.s_invokes.RemoveAll(i => i.owner == this);

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    /// <summary>Waits seconds of real time, whatever Time.timeScale is (awaited through AsyncAwaitUtil).</summary>
    public class WaitForSecondsRealtime
    {
        /// <summary>
        /// WaitForSecondsRealtime is not a YieldInstruction here and Coroutine.Step has no case for
        /// it, so a coroutine that yields it resumes on the next frame; in Unity the coroutine
        /// waits the given seconds of unscaled time.
        /// </summary>
        internal readonly float m_seconds;

        public WaitForSecondsRealtime(float time) { m_seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private float m_waitUntil = float.NegativeInfinity;
        private Coroutine m_waitFor;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal bool Ready => (m_waitFor == null || m_waitFor.m_done) && Time.time >= m_waitUntil;

        /// <summary>Runs the routine until its next yield.</summary>
        internal void Step()
        {
            m_waitFor = null;
            m_waitUntil = float.NegativeInfinity;
            while (!m_done && m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_done = true; return; }
                if (!more) { m_stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: m_stack.Push(nested); continue;
                    case Coroutine other: m_waitFor = other; return;
                    case WaitForSeconds wait: m_waitUntil = Time.time + wait.m_seconds; return;
                    default: return;
                }
            }
            m_done = true;
        }
    }
}
