// Stand-in for UnityEngine's Object (Unity is not in this build): names, Unity's null semantics, Instantiate, Destroy.
using System;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed Object equals null and is false as a bool,
    /// as in Unity. Destroy takes effect at the end of the frame.
    /// </summary>
    public class Object
    {
        internal string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        // Prefabs, their parts and the assets Resources returns: never destroyed, never sent messages.
        internal bool m_IsAsset;

        internal Object()
        {
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value;
        }

        /// <summary>Removes the object at the end of the frame (OnDisable, then OnDestroy).</summary>
        public static void Destroy(Object obj)
        {
            World.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            World.DestroyNow(obj);
        }

        /// <summary>Keeps a root GameObject (or the root one a component sits on) alive across single scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            World.DontDestroyOnLoad(target);
        }

        /// <summary>Live objects of the type on active GameObjects; assets are never returned.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            return World.FindObjectsOfType(type);
        }

        /// <summary>Deep clone named "(Clone)"; references into the original hierarchy point into the clone.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, true, false, Vector3.zero, Quaternion.identity);
        }

        /// <summary>The clone keeps the original's local position, rotation and scale under the parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, true, true, position, rotation);
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !x;
            bool yNull = !y;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            Object obj = other as Object;
            if (ReferenceEquals(obj, null) && other != null)
            {
                return false;
            }
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
