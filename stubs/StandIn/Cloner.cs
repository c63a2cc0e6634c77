// Stand-in engine core (not part of Unity's API): Object.Instantiate's deep clone with references remapped into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Clones a GameObject hierarchy. Each component is made fresh (its field initialisers run),
    /// then its fields are copied: every field for the stand-ins' own types, the serialised ones
    /// (public, not readonly or [NonSerialized], of a type Unity serialises) for the game's types.
    /// References to objects in the original hierarchy are pointed at their clones; arrays and
    /// List&lt;T&gt; become new collections and [Serializable] plain objects are deep-copied.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags k_Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly Assembly s_System = typeof(object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject;
            Component sourceComponent = original as Component;
            if (!ReferenceEquals(sourceComponent, null))
            {
                sourceRoot = sourceComponent.m_GameObject;
            }
            if (ReferenceEquals(sourceRoot, null))
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            List<Component> made = new List<Component>();
            World.BeginDefer();
            try
            {
                GameObject clone = CloneTree(sourceRoot, map, sources, made);
                for (int i = 0; i < made.Count; ++i)
                {
                    CopyFields(sources[i], made[i], made[i].GetType(), map, 0);
                }
                clone.m_Name = sourceRoot.m_Name + "(Clone)";
                foreach (Component component in made)
                {
                    World.ComponentAdded(component);
                }
                Transform source = sourceRoot.m_Transform;
                Transform target = clone.m_Transform;
                // When a pose is given, parent is never applied here, whereas Unity's Instantiate
                // with a position, rotation and parent puts the clone under that parent at that
                // world pose.
                if (hasPose)
                {
                    target.m_LocalPosition = position;
                    target.m_LocalRotation = rotation;
                }
                else if (parent == null || worldPositionStays)
                {
                    target.m_LocalPosition = source.position;
                    target.m_LocalRotation = source.rotation;
                    if (parent != null)
                    {
                        target.m_LocalScale = source.lossyScale;
                        target.SetParent(parent, true);
                    }
                }
                else
                {
                    target.SetParent(parent, false);
                }
                return (Object)map[original];
            }
            finally
            {
                World.EndDefer();
            }
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<Component> sources, List<Component> made)
        {
            GameObject clone = new GameObject(source.m_Name, true);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.m_Tag = source.m_Tag;
            clone.m_Layer = source.m_Layer;
            if (source.m_Transform is RectTransform)
            {
                clone.SwapTransform(new RectTransform());
            }
            clone.m_Transform.CopyFrom(source.m_Transform);
            map[source] = clone;
            map[source.m_Transform] = clone.m_Transform;
            foreach (Component component in source.m_Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.m_GameObject = clone;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                clone.m_Components.Add(copy);
                map[component] = copy;
                sources.Add(component);
                made.Add(copy);
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                GameObject childClone = CloneTree(child.m_GameObject, map, sources, made);
                childClone.m_Transform.m_Parent = clone.m_Transform;
                clone.m_Transform.m_Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        /// <summary>The engine's own bases keep their state; only the levels above them are copied.</summary>
        static bool IsEngineBase(Type type)
        {
            return type == typeof(object) || type == typeof(ValueType) || type == typeof(Object) || type == typeof(Component)
                || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject);
        }

        static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type level = type; level != null && !IsEngineBase(level); level = level.BaseType)
            {
                bool stubs = level.Assembly == s_Stubs;
                foreach (FieldInfo field in level.GetFields(k_Fields))
                {
                    if (field.IsLiteral)
                    {
                        continue;
                    }
                    // For the game's types, private fields marked [SerializeField] are skipped
                    // here, whereas Unity copies them into the clone as well.
                    if (!stubs && (!field.IsPublic || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerialisable(field.FieldType)))
                    {
                        continue;
                    }
                    field.SetValue(target, Remap(field.GetValue(source), map, depth));
                }
            }
        }

        /// <summary>The field types Unity serialises.</summary>
        static bool IsSerialisable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerialisable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerialisable(type.GetGenericArguments()[0]);
            }
            if (type.Assembly == s_System || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
            {
                return false;
            }
            return (type.IsValueType && type.Assembly == s_Stubs) || type.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Remap(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Delegate call = value as Delegate;
            if (call != null)
            {
                return RemapDelegate(call, map);
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                {
                    return value;
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i)
                {
                    copy.SetValue(Remap(array.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(Remap(item, map, depth));
                }
                return copy;
            }
            if (depth < 10 && type.Assembly != s_System && !(type.IsValueType && type.Assembly == s_Stubs)
                && type.IsDefined(typeof(SerializableAttribute), false))
            {
                if (map.TryGetValue(value, out mapped))
                {
                    return mapped;
                }
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                // Recording the copy makes an object shared by several fields stay shared in the
                // clone, whereas Unity's serialiser gives each field its own copy of a plain
                // [Serializable] object.
                if (!type.IsValueType)
                {
                    map[value] = copy;
                }
                CopyFields(value, copy, type, map, depth + 1);
                return copy;
            }
            return value;
        }

        /// <summary>
        /// A listener on a component of the cloned hierarchy (a Button's onClick wired in a prefab)
        /// calls that component's clone, as Unity's persistent listeners do; others stay as they are.
        /// </summary>
        static Delegate RemapDelegate(Delegate value, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate call in value.GetInvocationList())
            {
                object target;
                if (call.Target != null && map.TryGetValue(call.Target, out target))
                {
                    result = Delegate.Combine(result, Delegate.CreateDelegate(call.GetType(), target, call.Method));
                }
                else
                {
                    result = Delegate.Combine(result, call);
                }
            }
            return result;
        }
    }
}
