// Stand-in for UnityEngine's Coroutine (Unity is not in this build): the handle of a running routine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A running routine: its owner, the stack of nested IEnumerators it is inside, and what it
    /// waits on. Yielding a Coroutine waits for it to finish.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_WaitOn;
        internal int m_WaitFrame;
        internal double m_ResumeAt;

        internal Coroutine()
        {
        }
    }
}
