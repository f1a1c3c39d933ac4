// Stand-in for UnityEngine.Profiling.Profiler (Unity engine): see README.md.
using System;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
    // Real figures of this process: working set as used, private memory as reserved, the managed heap as Mono's.
    public static class Profiler
    {
        public static long usedHeapSizeLong { get { return Environment.WorkingSet; } }

        public static long GetMonoHeapSizeLong()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetTotalReservedMemoryLong()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return process.PrivateMemorySize64;
            }
        }
    }
}
