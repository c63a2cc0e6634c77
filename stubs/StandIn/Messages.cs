// Stand-in engine core (not part of Unity's API): Unity's messages found by name through reflection, cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    /// <summary>The message methods one behaviour type declares (null where it has none).</summary>
    internal sealed class MessageSet
    {
        internal MethodInfo Awake;
        internal MethodInfo OnEnable;
        internal MethodInfo Start;
        internal MethodInfo Update;
        internal MethodInfo LateUpdate;
        internal MethodInfo OnGUI;
        internal MethodInfo OnDisable;
        internal MethodInfo OnDestroy;
        internal MethodInfo OnApplicationPause;
        internal MethodInfo OnApplicationFocus;
        internal MethodInfo OnApplicationQuit;
    }

    /// <summary>
    /// Finds each message on the most-derived class that declares it, public or private, and
    /// calls it as Unity does: an exception is logged and the frame goes on.
    /// </summary>
    internal static class Messages
    {
        static readonly Dictionary<Type, MessageSet> s_Cache = new Dictionary<Type, MessageSet>();
        static readonly Type[] s_NoArgs = new Type[0];
        static readonly Type[] s_BoolArg = new Type[] { typeof(bool) };

        internal static MessageSet Get(Type type)
        {
            MessageSet set;
            if (!s_Cache.TryGetValue(type, out set))
            {
                set = new MessageSet();
                set.Awake = Find(type, "Awake", s_NoArgs);
                set.OnEnable = Find(type, "OnEnable", s_NoArgs);
                set.Start = Find(type, "Start", s_NoArgs);
                set.Update = Find(type, "Update", s_NoArgs);
                set.LateUpdate = Find(type, "LateUpdate", s_NoArgs);
                set.OnGUI = Find(type, "OnGUI", s_NoArgs);
                set.OnDisable = Find(type, "OnDisable", s_NoArgs);
                set.OnDestroy = Find(type, "OnDestroy", s_NoArgs);
                set.OnApplicationPause = Find(type, "OnApplicationPause", s_BoolArg);
                set.OnApplicationFocus = Find(type, "OnApplicationFocus", s_BoolArg);
                set.OnApplicationQuit = Find(type, "OnApplicationQuit", s_NoArgs);
                s_Cache[type] = set;
            }
            return set;
        }

        /// <summary>Also used for StartCoroutine(name): a method of that name and those parameters on the type or a base.</summary>
        internal static MethodInfo Find(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        internal static object Call(Behaviour behaviour, MethodInfo method, object[] arguments = null)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            catch (Exception e)
            {
                World.LogException(e);
                return null;
            }
        }

        /// <summary>Start; an IEnumerator Start runs as a coroutine.</summary>
        internal static void CallStart(Behaviour behaviour)
        {
            IEnumerator routine = Call(behaviour, Get(behaviour.GetType()).Start) as IEnumerator;
            MonoBehaviour mono = behaviour as MonoBehaviour;
            if (routine != null && mono != null)
            {
                Scheduler.Start(mono, routine, null);
            }
        }
    }
}
