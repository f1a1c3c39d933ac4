// Stand-in for UnityEngine.Event and EventType (Unity engine, IMGUI): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Event
    {
        private static readonly Queue<KeyCode> s_Keys = new Queue<KeyCode>();

        static Event()
        {
            PlayerLoop.EngineReset += () => { s_Keys.Clear(); current = null; };
        }

        // Set only during the OnGUI pass: the next queued key event (KeyDown), else a Repaint event.
        public static Event current { get; private set; }

        public EventType type { get; private set; }
        public KeyCode keyCode { get; private set; }
        public int button { get; }
        public int clickCount { get; }
        public bool isMouse { get { return false; } }

        // Stand-in only: the host presses a key for the IMGUI code; one queued key is delivered per frame.
        public static void QueueKey(KeyCode key)
        {
            s_Keys.Enqueue(key);
        }

        // Called by the player loop around the frame's OnGUI pass.
        internal static void EngineBeginGUI()
        {
            GUI.Drawn.Clear();
            current = new Event();
            if (s_Keys.Count > 0)
            {
                current.type = EventType.KeyDown;
                current.keyCode = s_Keys.Dequeue();
            }
            else
            {
                current.type = EventType.Repaint;
            }
        }

        internal static void EngineEndGUI()
        {
            current = null;
            GUI.TakeTypedText();
        }
    }

    public enum EventType
    {
        KeyDown = 4,
        Repaint = 7
    }
}
