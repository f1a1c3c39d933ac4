/*
 * Dump is static, so it needs no instance; resetTime defaults to false.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class MemorySnapshot
{

    public MemorySnapshot()
    { }
    public static void Dump(string message, bool resetTime = false)
    {
    }
}
