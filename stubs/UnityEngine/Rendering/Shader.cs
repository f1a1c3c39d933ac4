// Stand-in for UnityEngine.Shader (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        // Global shader properties by id, as set (buffers, matrices, vectors).
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        Shader()
        {
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        // No shader assets here: a blank shader of that name.
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        // FNV-1a of the name: the same id for the same name, whatever the call order.
        public static int PropertyToID(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public static void SetGlobalBuffer(string name, ComputeBuffer buffer) { globals[PropertyToID(name)] = buffer; }
        public static void SetGlobalMatrix(string name, Matrix4x4 mat) { globals[PropertyToID(name)] = mat; }
        public static void SetGlobalVector(string name, Vector4 vec) { globals[PropertyToID(name)] = vec; }
    }
}
