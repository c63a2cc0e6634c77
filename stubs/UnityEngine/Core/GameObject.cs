// Stand-in for UnityEngine's GameObject (Unity is not in this build): components, activity, tag, layer, look-ups.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// An object of a scene: a Transform and other components. New ones join the scene being built
    /// (or the active scene); in asset mode they belong to no scene and get no messages.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal int m_Layer;
        // Meaningful on roots only: the scene the object belongs to.
        internal SceneData m_Scene;

        internal GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool register)
        {
            m_Name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (register)
            {
                World.Register(this);
            }
        }

        /// <summary>
        /// The first active GameObject with that name. A name with '/' is a path matched against the
        /// object and its parents ("AppRoot/Main Camera"); a leading '/' anchors it at a root.
        /// </summary>
        public static GameObject Find(string name)
        {
            return World.Find(name);
        }

        /// <summary>The first active GameObject with that tag.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return World.FindWithTag(tag);
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public int layer
        {
            get { return m_Layer; }
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public Scene scene
        {
            get { return new Scene(m_Transform.root.m_GameObject.m_Scene); }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        /// <summary>Activating runs Awake (first time) and OnEnable down the hierarchy; deactivating runs OnDisable and stops coroutines.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            World.ActivityChanged(this, wasActive);
        }

        /// <summary>Awake runs at once (OnEnable too when active), except inside a scene builder.</summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponentOfType(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    SwapTransform(new RectTransform());
                }
                return m_Transform;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            World.ComponentAdded(component);
            return component;
        }

        /// <summary>Puts a RectTransform in the Transform's place, keeping its pose, parent and children.</summary>
        internal void SwapTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.m_GameObject = this;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = replacement;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = replacement;
                replacement.m_Children.Add(child);
            }
            old.m_Children.Clear();
            m_Components[m_Components.IndexOf(old)] = replacement;
            m_Transform = replacement;
            old.m_Destroyed = true;
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>The first component that is a T (a class, base class or interface).</summary>
        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>Depth first from this object, which is always searched, as in Unity; of its children only active ones are.</summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (!child.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                found = child.m_GameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>This object, then its parents; only active GameObjects are searched.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>All Ts on this object and its children, depth first; inactive GameObjects are skipped.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            if (activeInHierarchy)
            {
                Collect(found);
            }
            return found.ToArray();
        }

        void Collect<T>(List<T> found)
        {
            foreach (Component component in m_Components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    child.m_GameObject.Collect(found);
                }
            }
        }
    }
}
