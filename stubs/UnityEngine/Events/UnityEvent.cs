// Stand-in for UnityEngine.Events' UnityEvent (Unity is not in this build): runtime listeners kept in order and called by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Base of the UnityEvents; a click or a value change is an Invoke of the event.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    /// <summary>
    /// Event without arguments (Button.onClick). Listeners run in the order they were added; a
    /// listener added or removed during Invoke takes effect from the next Invoke, as in Unity.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray())
            {
                call();
            }
        }
    }

    /// <summary>
    /// Event with one argument (Toggle.onValueChanged); same rules as UnityEvent.
    /// </summary>
    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_Calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
