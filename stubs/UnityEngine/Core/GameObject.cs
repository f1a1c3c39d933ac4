// Stand-in for UnityEngine.GameObject (Unity engine): see README.md.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        private Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            PlayerLoop.s_GameObjects.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any value is accepted here, unlike Unity, which logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws a UnityException for a tag that
        /// is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    GameObject go = t.m_GameObject;
                    if (!go.m_ActiveSelf || go.m_Destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Only exact names are compared here; Unity's Find treats a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in PlayerLoop.s_GameObjects)
            {
                if (go.m_Name == name && !go.m_Destroyed && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (activeInHierarchy != before)
            {
                PlayerLoop.ActiveChanged(this, !before);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adding a RectTransform replaces the Transform, as Unity does.
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    RectTransform rect = new RectTransform();
                    rect.m_GameObject = this;
                    m_Transform.ReplaceWith(rect);
                    m_Components[0] = rect;
                    m_Transform = rect;
                }
                return m_Transform;
            }
            Component component = (Component)Activator.CreateInstance(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            PlayerLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        // The object itself is searched whatever its state; its children only when active, unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (t.m_GameObject.activeInHierarchy)
                {
                    T found = t.m_GameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, false);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
        {
            if (!selfOnly && !includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    list.Add((T)(object)component);
                }
            }
            if (!selfOnly)
            {
                foreach (Transform child in m_Transform.m_Children)
                {
                    child.m_GameObject.Collect(list, includeInactive, false);
                }
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Broadcast(methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        private bool Broadcast(string methodName, object value)
        {
            bool received = Deliver(methodName, value);
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                received |= child.m_GameObject.Broadcast(methodName, value);
            }
            return received;
        }

        // Calls the named method (no parameter, or one taking the value) on each MonoBehaviour of an active object.
        private bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component component in m_Components.ToArray())
            {
                if (!(component is MonoBehaviour) || component.m_Destroyed)
                {
                    continue;
                }
                MethodInfo method = Messages.FindMethod(component.GetType(), methodName, 1) ?? Messages.FindMethod(component.GetType(), methodName, 0);
                if (method == null)
                {
                    continue;
                }
                received = true;
                object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
                Messages.Invoke(method, component, args);
            }
            return received;
        }
    }
}
