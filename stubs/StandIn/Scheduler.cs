// Stand-in engine core (not part of Unity's API): the coroutine scheduler behind MonoBehaviour.StartCoroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// Runs coroutines. A yielded IEnumerator (a nested routine, a CustomYieldInstruction such as
    /// WaitUntil or WWW, or any other enumerator) runs inside the same coroutine until it ends.
    /// null and other values wait one frame; WaitForSeconds waits for scaled time; a Coroutine or
    /// AsyncOperation is waited for; WaitForEndOfFrame resumes after LateUpdate and OnGUI.
    /// </summary>
    internal static class Scheduler
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started: the routine is null.");
                return null;
            }
            GameObject go = owner.m_GameObject;
            if (owner.m_Destroyed || go.m_IsAsset || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + go.m_Name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine();
            coroutine.m_Owner = owner;
            coroutine.m_Routine = routine;
            coroutine.m_MethodName = methodName;
            coroutine.m_Stack.Push(routine);
            s_Running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static Coroutine StartByName(MonoBehaviour owner, string methodName)
        {
            MethodInfo method = Messages.Find(owner.GetType(), methodName, Type.EmptyTypes);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Start(owner, (IEnumerator)method.Invoke(owner, null), methodName);
        }

        /// <summary>Runs the routine until it yields something to wait on, or ends.</summary>
        static void Advance(Coroutine coroutine)
        {
            while (!coroutine.m_Done)
            {
                IEnumerator top = coroutine.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    World.LogException(e);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    coroutine.m_Stack.Pop();
                    if (coroutine.m_Stack.Count == 0)
                    {
                        Finish(coroutine);
                        ResumeWaiters(coroutine);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    coroutine.m_Stack.Push(nested);
                    continue;
                }
                coroutine.m_WaitOn = current;
                coroutine.m_WaitFrame = World.s_Frame;
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null)
                {
                    coroutine.m_ResumeAt = UnityEngine.Time.s_Time + seconds.m_Seconds;
                }
                if (current is WaitForEndOfFrame && !World.s_BeforeEndOfFrame)
                {
                    coroutine.m_WaitFrame = World.s_Frame + 1;
                }
                return;
            }
        }

        /// <summary>Routines that yielded this one go on as soon as it ends.</summary>
        static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine waiter in s_Running.ToArray())
            {
                if (!waiter.m_Done && ReferenceEquals(waiter.m_WaitOn, finished))
                {
                    Advance(waiter);
                }
            }
        }

        static bool Ready(Coroutine coroutine)
        {
            if (World.s_Frame <= coroutine.m_WaitFrame)
            {
                return false;
            }
            object wait = coroutine.m_WaitOn;
            if (wait is WaitForSeconds)
            {
                return UnityEngine.Time.s_Time >= coroutine.m_ResumeAt - 1e-5;
            }
            Coroutine other = wait as Coroutine;
            if (other != null)
            {
                return other.m_Done;
            }
            AsyncOperation operation = wait as AsyncOperation;
            if (operation != null)
            {
                return operation.isDone;
            }
            // WaitForFixedUpdate also lands here and resumes after one frame, whereas Unity
            // resumes it after the next physics step.
            return true;
        }

        /// <summary>The coroutine phase, after Update.</summary>
        internal static void RunFrame()
        {
            foreach (Coroutine coroutine in s_Running.ToArray())
            {
                if (!coroutine.m_Done && !(coroutine.m_WaitOn is WaitForEndOfFrame) && Ready(coroutine))
                {
                    Advance(coroutine);
                }
            }
            s_Running.RemoveAll(coroutine => coroutine.m_Done);
        }

        /// <summary>The end-of-frame phase: routines waiting on WaitForEndOfFrame.</summary>
        internal static void RunEndOfFrame()
        {
            foreach (Coroutine coroutine in s_Running.ToArray())
            {
                if (!coroutine.m_Done && coroutine.m_WaitOn is WaitForEndOfFrame && World.s_Frame >= coroutine.m_WaitFrame)
                {
                    Advance(coroutine);
                }
            }
            s_Running.RemoveAll(coroutine => coroutine.m_Done);
        }

        static void Finish(Coroutine coroutine)
        {
            coroutine.m_Done = true;
            coroutine.m_Stack.Clear();
            coroutine.m_WaitOn = null;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, owner))
            {
                Finish(routine);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine coroutine in s_Running)
            {
                if (ReferenceEquals(coroutine.m_Owner, owner) && ReferenceEquals(coroutine.m_Routine, routine))
                {
                    Finish(coroutine);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine coroutine in s_Running)
            {
                if (ReferenceEquals(coroutine.m_Owner, owner) && coroutine.m_MethodName == methodName)
                {
                    Finish(coroutine);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in s_Running)
            {
                if (ReferenceEquals(coroutine.m_Owner, owner))
                {
                    Finish(coroutine);
                }
            }
        }

        internal static void Clear()
        {
            s_Running.Clear();
        }
    }
}
