// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): see README.md.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        // The last enabled EventSystem that is still alive.
        public static EventSystem current
        {
            get
            {
                // Unity returns the first EventSystem enabled instead; here the most recently
                // enabled one wins, and re-enabling moves a system to the end.
                for (int i = s_Enabled.Count - 1; i >= 0; i--)
                {
                    if (s_Enabled[i] != null)
                    {
                        return s_Enabled[i];
                    }
                }
                return null;
            }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        internal bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity logs an error for a selection made during another selection; this stub returns
            // silently.
            if (m_SelectionGuard || selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            BaseEventData data = new BaseEventData(this);
            foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(m_CurrentSelected))
            {
                handler.OnDeselect(data);
            }
            m_CurrentSelected = selected;
            foreach (ISelectHandler handler in Handlers<ISelectHandler>(m_CurrentSelected))
            {
                handler.OnSelect(data);
            }
            m_SelectionGuard = false;
        }

        // The object's components that implement T and are active and enabled, as ExecuteEvents finds them.
        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> handlers = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return handlers;
            }
            foreach (Component component in go.transform.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(component as T);
                }
            }
            return handlers;
        }

        internal override void OnEngineEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        internal override void OnEngineDisable()
        {
            s_Enabled.Remove(this);
        }
    }
}
