// Stand-in for the Unity player's frame loop (stand-in only, no Unity counterpart): see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // One frame: Start, FixedUpdate, Update, asynchronous operations, coroutines, engine updates, LateUpdate, OnGUI,
    // due Destroys, OnApplicationQuit if asked; then key edges clear and Time advances.
    public static class PlayerLoop
    {
        private struct PendingDestroy
        {
            internal Object Target;
            internal double Time;
        }

        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<AsyncOperation> s_AsyncOperations = new List<AsyncOperation>();
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
        private static List<Behaviour> s_Deferred = new List<Behaviour>();
        private static int s_DeferDepth;
        private static bool s_InFrame;
        private static bool s_QuitPending;
        internal static int s_Frame;

        public static bool QuitRequested { get; private set; }

        // Other stand-ins clear their static state here.
        internal static event Action EngineReset;

        public static void RunFrame()
        {
            s_InFrame = true;
            try
            {
                StartPass();
                Time.s_InFixedUpdate = true;
                while (Time.s_FixedTime <= Time.s_Time + 1e-6)
                {
                    Time.s_FixedTime += Time.kStep;
                    CallAll(m => m.FixedUpdate);
                }
                Time.s_InFixedUpdate = false;
                StartPass();
                CallAll(m => m.Update);
                StepAsyncOperations();
                StepCoroutines();
                EngineUpdate();
                CallAll(m => m.LateUpdate);
                Guard(Event.EngineBeginGUI);
                // OnGUI runs once per frame here, whereas Unity calls it once per GUI event, so at
                // least twice a frame (layout and repaint).
                CallAll(m => m.OnGUI);
                Guard(Event.EngineEndGUI);
                DestroyDue();
                if (s_QuitPending)
                {
                    SendQuit();
                }
            }
            finally
            {
                Time.s_InFixedUpdate = false;
                s_InFrame = false;
                Input.EndFrame();
                s_Frame++;
                Time.Advance();
            }
        }

        // Drops every object (engine hooks see them disabled, scripts get no message) and all engine state.
        public static void Reset()
        {
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_EnableState)
                {
                    behaviour.m_EnableState = false;
                    Guard(behaviour.OnEngineDisable);
                }
            }
            foreach (GameObject go in s_GameObjects)
            {
                go.m_Destroyed = true;
                foreach (Component component in go.m_Components)
                {
                    component.m_Destroyed = true;
                }
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            s_AsyncOperations.Clear();
            s_Deferred.Clear();
            s_DeferDepth = 0;
            s_InFrame = false;
            s_QuitPending = false;
            QuitRequested = false;
            s_Frame = 0;
            Time.Clear();
            Input.Clear();
            Screen.Clear();
            Cursor.Clear();
            Application.Clear();
            SceneManager.Clear();
            Resources.Clear();
            Video.VideoPlayer.Clear();
            if (EngineReset != null)
            {
                EngineReset();
            }
            lock (Debug.Logged)
            {
                Debug.Logged.Clear();
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void StartPass()
        {
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (!behaviour.m_Started && behaviour.m_EnableState)
                {
                    behaviour.m_Started = true;
                    IEnumerator routine = Messages.Invoke(behaviour.m_Messages.Start, behaviour, null) as IEnumerator;
                    if (routine != null)
                    {
                        StartCoroutine((MonoBehaviour)behaviour, routine, null);
                    }
                }
            }
        }

        private static void CallAll(Func<Messages, MethodInfo> message)
        {
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Started && behaviour.m_EnableState)
                {
                    Messages.Invoke(message(behaviour.m_Messages), behaviour, null);
                }
            }
        }

        private static void EngineUpdate()
        {
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_EnableState)
                {
                    try
                    {
                        behaviour.OnEngineUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static void StepAsyncOperations()
        {
            foreach (AsyncOperation operation in s_AsyncOperations.ToArray())
            {
                if (!operation.m_IsDone && operation.m_CreatedFrame < s_Frame)
                {
                    Guard(operation.EngineStep);
                }
            }
            s_AsyncOperations.RemoveAll(o => o.m_IsDone);
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (!coroutine.m_Done && coroutine.IsReady)
                {
                    coroutine.Step();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine '" + (name ?? routine.GetType().Name) + "' couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in s_Coroutines)
            {
                if (ReferenceEquals(coroutine.m_Owner, owner))
                {
                    coroutine.m_Done = true;
                }
            }
        }

        // Awake, then OnEnable if enabled; while a scene or a clone is being built, both wait for EndDefer.
        private static void Activate(Behaviour behaviour)
        {
            if (!behaviour.m_Awoken)
            {
                if (s_DeferDepth > 0)
                {
                    s_Deferred.Add(behaviour);
                    return;
                }
                behaviour.m_Awoken = true;
                Messages.Invoke(behaviour.m_Messages.Awake, behaviour, null);
                if (behaviour.m_Destroyed || !behaviour.m_GameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (behaviour.m_Enabled && !behaviour.m_EnableState)
            {
                behaviour.m_EnableState = true;
                Guard(behaviour.OnEngineEnable);
                Messages.Invoke(behaviour.m_Messages.OnEnable, behaviour, null);
            }
        }

        private static void Deactivate(Behaviour behaviour)
        {
            if (behaviour.m_EnableState)
            {
                behaviour.m_EnableState = false;
                Messages.Invoke(behaviour.m_Messages.OnDisable, behaviour, null);
                Guard(behaviour.OnEngineDisable);
            }
        }

        internal static void BeginDefer()
        {
            s_DeferDepth++;
        }

        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0)
            {
                return;
            }
            while (s_Deferred.Count > 0)
            {
                List<Behaviour> deferred = s_Deferred;
                s_Deferred = new List<Behaviour>();
                foreach (Behaviour behaviour in deferred)
                {
                    if (!behaviour.m_Destroyed && behaviour.m_GameObject.activeInHierarchy)
                    {
                        Activate(behaviour);
                    }
                }
            }
        }

        internal static void ComponentAdded(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null)
            {
                return;
            }
            behaviour.m_Messages = Messages.For(behaviour);
            s_Behaviours.Add(behaviour);
            if (component.m_GameObject.activeInHierarchy)
            {
                Activate(behaviour);
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (behaviour.m_GameObject == null || behaviour.m_Destroyed || !behaviour.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.m_Enabled)
            {
                Activate(behaviour);
            }
            else
            {
                Deactivate(behaviour);
            }
        }

        // The object's activeInHierarchy changed: its subtree's components get Awake/OnEnable or OnDisable.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.activeInHierarchy != active)
            {
                return;
            }
            foreach (Component component in go.m_Components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour == null || behaviour.m_Destroyed || !ReferenceEquals(behaviour.m_GameObject, go))
                {
                    continue;
                }
                if (active)
                {
                    Activate(behaviour);
                }
                else
                {
                    Deactivate(behaviour);
                    StopIfMono(behaviour);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    ActiveChanged(child.m_GameObject, active);
                }
            }
        }

        private static void StopIfMono(Behaviour behaviour)
        {
            MonoBehaviour mono = behaviour as MonoBehaviour;
            if (mono != null)
            {
                StopCoroutines(mono);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (!Object.IsNull(target))
            {
                s_Destroys.Add(new PendingDestroy { Target = target, Time = Time.s_Time + delay });
            }
        }

        private static void DestroyDue()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                List<PendingDestroy> due = s_Destroys.FindAll(d => d.Time <= Time.s_Time + 1e-6);
                if (due.Count == 0)
                {
                    return;
                }
                s_Destroys.RemoveAll(d => d.Time <= Time.s_Time + 1e-6);
                foreach (PendingDestroy pending in due)
                {
                    DestroyNow(pending.Target);
                }
                Purge();
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target.m_Destroyed)
            {
                return;
            }
            GameObject go = target as GameObject;
            Component component = target as Component;
            if (go != null)
            {
                DestroyGameObject(go);
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (component != null)
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    Deactivate(behaviour);
                    StopIfMono(behaviour);
                    if (behaviour.m_Awoken)
                    {
                        Messages.Invoke(behaviour.m_Messages.OnDestroy, behaviour, null);
                    }
                }
                component.m_GameObject.m_Components.Remove(component);
                component.m_Destroyed = true;
            }
            else
            {
                target.m_Destroyed = true;
            }
        }

        // OnDisable through the subtree, then OnDestroy (parents first), then the objects are gone.
        private static void DestroyGameObject(GameObject go)
        {
            DisableTree(go);
            CallOnDestroy(go);
            Transform t = go.transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            MarkDestroyed(go);
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    Deactivate(behaviour);
                    StopIfMono(behaviour);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DisableTree(child.m_GameObject);
            }
        }

        private static void CallOnDestroy(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.m_Awoken && !behaviour.m_Destroyed)
                {
                    StopIfMono(behaviour);
                    Messages.Invoke(behaviour.m_Messages.OnDestroy, behaviour, null);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                CallOnDestroy(child.m_GameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children)
            {
                MarkDestroyed(child.m_GameObject);
            }
            foreach (Component component in go.m_Components)
            {
                component.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }

        private static void Purge()
        {
            s_GameObjects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        // Scene load in Single mode: every root not marked DontDestroyOnLoad goes at once.
        internal static void DestroyScene()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                {
                    DestroyGameObject(go);
                }
            }
            Purge();
        }

        internal static void RequestQuit()
        {
            if (s_InFrame)
            {
                s_QuitPending = true;
            }
            else
            {
                SendQuit();
            }
        }

        private static void SendQuit()
        {
            s_QuitPending = false;
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Awoken && !behaviour.m_Destroyed && behaviour.m_GameObject.activeInHierarchy)
                {
                    Messages.Invoke(behaviour.m_Messages.OnApplicationQuit, behaviour, null);
                }
            }
        }
    }
}
