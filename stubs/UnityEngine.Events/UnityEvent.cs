// Stand-in for UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>): events
// holding runtime listeners, called in the order they were added. Runtime listeners are not
// serialized, so Instantiate gives a copy an event without them, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>Removes every listener added from code.</summary>
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_runtimeListeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            m_runtimeListeners.Add(call);
        }

        public override void RemoveAllListeners() => m_runtimeListeners.Clear();

        /// <summary>Calls the listeners registered when the call starts.</summary>
        public void Invoke()
        {
            foreach (var listener in m_runtimeListeners.ToArray()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> m_runtimeListeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            m_runtimeListeners.Add(call);
        }

        public override void RemoveAllListeners() => m_runtimeListeners.Clear();

        /// <summary>Calls the listeners registered when the call starts.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (var listener in m_runtimeListeners.ToArray()) listener(arg0);
        }
    }
}
