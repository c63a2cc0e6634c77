/*
 * Provides one lazily created instance per type argument. Instance builds it on the first call
 * through CreateInstance, which checks again under a lock so concurrent first calls produce a
 * single object. Creation refuses any type with a public constructor and otherwise calls its
 * non-public parameterless constructor through reflection.
 */
using System;
using UnityEngine;
using System.Reflection;

namespace Jet
{
    public class Singleton<T> where T:class
    {
        private static T instance;
        private static object initLock = new object();

        static public T Instance()
        {
            if (Singleton<T>.instance == null)
            {
                Singleton<T>.CreateInstance();
            }

            return Singleton<T>.instance;
        }

        static public bool IsInstanced()
        {
            return !(Singleton<T>.instance == null);
        }

        static private void CreateInstance()
        {
            lock (Singleton<T>.initLock)
            {
                if (Singleton<T>.instance == null)
                {
                    Type t = typeof(T);

                    //We must create on an accessible ctor is accesible
                    ConstructorInfo[] ctorOptions = t.GetConstructors();

                    // GetConstructors lists only public instance constructors, so a type with only
                    // a private one passes this check.
                    if (ctorOptions.Length > 0)
                    {
                        throw new InvalidOperationException(string.Format("{0} has at least one accesible ctor making it impossible to enforce singleton behaviour", t.Name));
                    }

                    Singleton<T>.instance = (T)Activator.CreateInstance(t, true);
                }
            }
        }
    }
}
