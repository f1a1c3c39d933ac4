// Stand-in for Unity's message dispatch (Unity engine, internal): see README.md.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The message methods a MonoBehaviour type declares (private, inherited or virtual), found once per type.
    internal sealed class Messages
    {
        private const BindingFlags kFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<Type, Messages> s_ByType = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly Messages None = new Messages();

        /// <summary>
        /// Only these ten messages are looked up for each type; other messages that Unity sends,
        /// such as OnApplicationPause, OnTriggerEnter or OnCollisionEnter, have no entry here.
        /// </summary>
        internal MethodInfo Awake;
        internal MethodInfo OnEnable;
        internal MethodInfo Start;
        internal MethodInfo FixedUpdate;
        internal MethodInfo Update;
        internal MethodInfo LateUpdate;
        internal MethodInfo OnGUI;
        internal MethodInfo OnDisable;
        internal MethodInfo OnDestroy;
        internal MethodInfo OnApplicationQuit;

        internal static Messages For(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour))
            {
                return None;
            }
            Type type = behaviour.GetType();
            Messages messages;
            if (!s_ByType.TryGetValue(type, out messages))
            {
                messages = new Messages();
                messages.Awake = FindMethod(type, "Awake", 0);
                messages.OnEnable = FindMethod(type, "OnEnable", 0);
                messages.Start = FindMethod(type, "Start", 0);
                messages.FixedUpdate = FindMethod(type, "FixedUpdate", 0);
                messages.Update = FindMethod(type, "Update", 0);
                messages.LateUpdate = FindMethod(type, "LateUpdate", 0);
                messages.OnGUI = FindMethod(type, "OnGUI", 0);
                messages.OnDisable = FindMethod(type, "OnDisable", 0);
                messages.OnDestroy = FindMethod(type, "OnDestroy", 0);
                messages.OnApplicationQuit = FindMethod(type, "OnApplicationQuit", 0);
                s_ByType[type] = messages;
            }
            return messages;
        }

        // The most derived instance method of that name and parameter count, public or not, below MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(kFlags))
                {
                    if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length == parameterCount)
                    {
                        found = method;
                        break;
                    }
                }
            }
            s_Methods[key] = found;
            return found;
        }

        // Runs a script method; an exception it throws is logged and the loop goes on, as in Unity.
        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
