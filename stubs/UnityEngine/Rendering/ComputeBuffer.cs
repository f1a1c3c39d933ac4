// Stand-in for UnityEngine.ComputeBuffer (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    // Holds the last data set; there is no GPU.
    public sealed class ComputeBuffer
    {
        internal readonly int count;
        internal readonly int stride;
        internal Array data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(Array data) { this.data = data; }
        public void Release() { data = null; }
    }
}
