// Stand-in for UnityEngine.Object (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name;
        internal bool m_Destroyed;
        internal bool m_DontDestroyOnLoad;

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            get
            {
                Component component = this as Component;
                if (component != null)
                {
                    return component.m_GameObject != null ? component.m_GameObject.m_Name : null;
                }
                return m_Name;
            }
            set
            {
                Component component = this as Component;
                if (component != null)
                {
                    if (component.m_GameObject != null)
                    {
                        component.m_GameObject.m_Name = value;
                    }
                    return;
                }
                m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        /// <summary>
        /// Equals and GetHashCode are not overridden in this stub, so Equals(null) on a destroyed
        /// object gives false, whereas Unity's Equals gives true, as this operator does.
        /// </summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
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

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            PlayerLoop.ScheduleDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            PlayerLoop.ScheduleDestroy(obj, 0f);
        }

        // Marks the object's GameObject; a scene load in Single mode keeps the roots so marked.
        public static void DontDestroyOnLoad(Object target)
        {
            // Unity logs a warning and does not mark a target that is neither a root GameObject
            // nor on one; this stub marks any GameObject and gives no warning.
            Component component = target as Component;
            Object marked = component != null ? component.m_GameObject : target;
            if (!IsNull(marked))
            {
                marked.m_DontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in PlayerLoop.s_GameObjects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T)
                {
                    return go as T;
                }
                foreach (Component component in go.m_Components)
                {
                    T found = component as T;
                    if (found != null && !component.m_Destroyed)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Clone(original, true, position, rotation);
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }
    }
}
