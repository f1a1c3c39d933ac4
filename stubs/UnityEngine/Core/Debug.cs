// Stand-in for UnityEngine.Debug (Unity engine): see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Writes each message to standard output ("Warning: ", "Error: ", "Exception: " before the others) and keeps the lines.
    public class Debug
    {
        // Stand-in only: every line logged since PlayerLoop.Reset().
        public static readonly List<string> Logged = new List<string>();

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(string level, object message)
        {
            string line = level + (message != null ? message.ToString() : "Null");
            lock (Logged)
            {
                Logged.Add(line);
                Console.Out.WriteLine(line);
            }
        }
    }
}
