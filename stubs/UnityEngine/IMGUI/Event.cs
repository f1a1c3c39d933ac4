// Stand-in for UnityEngine.Event and EventType (Unity engine, IMGUI): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Event
    {
        private static readonly Queue<Event> s_Events = new Queue<Event>();

        static Event()
        {
            PlayerLoop.EngineReset += () => { s_Events.Clear(); current = null; };
        }

        // Set only during the OnGUI pass: the next queued key or mouse event, else a Repaint event.
        public static Event current { get; private set; }

        public EventType type { get; private set; }
        public KeyCode keyCode { get; private set; }
        public int button { get; private set; }
        public int clickCount { get; private set; }
        public bool isMouse { get { return type == EventType.MouseDown; } }

        // Stand-in only: the host presses a key for the IMGUI code; one queued event is delivered per frame.
        public static void QueueKey(KeyCode key)
        {
            s_Events.Enqueue(new Event { type = EventType.KeyDown, keyCode = key });
        }

        // Stand-in only: the host presses a mouse button (0 left, 1 right), clickCount times in a row.
        public static void QueueMouse(int button, int clickCount)
        {
            s_Events.Enqueue(new Event { type = EventType.MouseDown, button = button, clickCount = clickCount });
        }

        // Called by the player loop around the frame's OnGUI pass.
        internal static void EngineBeginGUI()
        {
            GUI.Drawn.Clear();
            current = s_Events.Count > 0 ? s_Events.Dequeue() : new Event { type = EventType.Repaint };
        }

        internal static void EngineEndGUI()
        {
            current = null;
            GUI.TakeTypedText();
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        KeyDown = 4,
        Repaint = 7
    }
}
