// Stand-in for Object.Instantiate's copying (Unity engine, internal): see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Clones a GameObject hierarchy with its components. Fields are copied as Unity's serializer would, public or private:
    // values, strings, Objects (remapped to the clones when inside the hierarchy), arrays, lists and [Serializable] classes
    // (new copies). [NonSerialized], readonly, delegate and other fields keep the clone's own initial value.
    internal static class ObjectCloner
    {
        private const BindingFlags kFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component originalComponent = original as Component;
            GameObject source = originalComponent != null ? originalComponent.m_GameObject : original as GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.m_Destroyed = false;
                copy.m_DontDestroyOnLoad = false;
                copy.m_Name = original.m_Name + "(Clone)";
                CopyFields(original, copy, map);
                return copy;
            }
            PlayerLoop.BeginDefer();
            try
            {
                List<Component> pairs = new List<Component>();
                GameObject root = CloneTree(source, null, map, pairs);
                root.m_Name = source.m_Name + "(Clone)";
                for (int i = 0; i < pairs.Count; i += 2)
                {
                    CopyFields(pairs[i], pairs[i + 1], map);
                }
                if (place)
                {
                    root.transform.SetPositionAndRotation(position, rotation);
                }
                return originalComponent != null ? (Object)map[original] : root;
            }
            finally
            {
                PlayerLoop.EndDefer();
            }
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(source.m_Name);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            go.isStatic = source.isStatic;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            foreach (Component component in source.m_Components)
            {
                Component copy;
                Transform t = component as Transform;
                if (t != null)
                {
                    copy = component is RectTransform ? go.AddComponent(typeof(RectTransform)) : go.transform;
                    go.transform.m_LocalPosition = t.m_LocalPosition;
                    go.transform.m_LocalRotation = t.m_LocalRotation;
                    go.transform.m_LocalScale = t.m_LocalScale;
                }
                else
                {
                    copy = go.AddComponent(component.GetType());
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                map[component] = copy;
                pairs.Add(component);
                pairs.Add(copy);
            }
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            foreach (Transform child in source.transform.m_Children)
            {
                CloneTree(child.m_GameObject, go.transform, map, pairs);
            }
            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo field in Fields(source.GetType()))
            {
                bool copied;
                object value = CopyValue(field.GetValue(source), map, out copied);
                if (copied)
                {
                    field.SetValue(target, value);
                }
            }
        }

        // The copyable fields of a type and its bases, up to the engine's own base classes.
        private static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(kFlags))
                {
                    // Unlike Unity's serializer, which copies a private field only when it has
                    // [SerializeField], this stub copies every private field that is not
                    // [NonSerialized].
                    if (!field.IsNotSerialized && !field.IsInitOnly && !field.IsLiteral)
                    {
                        list.Add(field);
                    }
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        // A struct without reference fields is copied as it is.
        private static bool IsPlain(Type type)
        {
            bool plain;
            if (!s_Plain.TryGetValue(type, out plain))
            {
                plain = true;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type f = field.FieldType;
                    plain &= f.IsPrimitive || f.IsEnum || (f.IsValueType && f != type && IsPlain(f));
                }
                s_Plain[type] = plain;
            }
            return plain;
        }

        private static object CopyValue(object value, Dictionary<object, object> map, out bool copied)
        {
            copied = true;
            // A null field stays null in the clone, whereas Unity's serializer gives the clone a
            // new instance for a null field whose type is a [Serializable] class.
            if (value == null || value is string)
            {
                return value;
            }
            object mapped;
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            if (value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                if (!IsPlain(type))
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        bool fieldCopied;
                        object fieldValue = CopyValue(field.GetValue(value), map, out fieldCopied);
                        if (fieldCopied)
                        {
                            field.SetValue(value, fieldValue);
                        }
                    }
                }
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array arrayCopy = (Array)array.Clone();
                map[value] = arrayCopy;
                Type element = type.GetElementType();
                // Arrays of any rank are cloned, but only one-dimensional ones have their elements
                // copied by these rules; Unity's serializer skips multi-dimensional arrays and
                // leaves the clone's initial value.
                if (array.Rank == 1 && !(element.IsValueType && IsPlain(element)) && element != typeof(string))
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        bool elementCopied;
                        object item = CopyValue(array.GetValue(i), map, out elementCopied);
                        if (elementCopied)
                        {
                            arrayCopy.SetValue(item, i);
                        }
                    }
                }
                return arrayCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList listCopy = (IList)Activator.CreateInstance(type);
                map[value] = listCopy;
                foreach (object item in list)
                {
                    bool itemCopied;
                    object itemCopy = CopyValue(item, map, out itemCopied);
                    // An item that these rules skip, such as an instance of a class without
                    // [Serializable], goes into the new list as the same reference; Unity's
                    // serializer does not copy a list of such a type at all.
                    listCopy.Add(itemCopied ? itemCopy : item);
                }
                return listCopy;
            }
            if (!(value is Delegate) && type.IsDefined(typeof(SerializableAttribute), false)
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                object copy = type.GetConstructor(kFlags & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                // The map is filled before the fields are copied, so every later reference to the
                // same instance shares this one copy and a cycle stops here; Unity's serializer
                // makes separate copies for two fields that share one instance.
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            copied = false;
            return null;
        }
    }
}
