// Stand-in for UnityEngine's yield instructions (Unity is not in this build): what a coroutine can wait on.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base of the values a coroutine yields to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A wait that is polled each frame while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits for the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Resumes at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Waits until the predicate is true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    /// <summary>An operation that finishes later; isDone tells when.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;

        internal AsyncOperation()
        {
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }
    }

    /// <summary>Resources.LoadAsync's operation, holding the loaded asset.</summary>
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        internal ResourceRequest()
        {
        }

        public Object asset
        {
            get { return m_Asset; }
        }
    }
}
