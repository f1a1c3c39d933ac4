/*
 * Adds a name and a millisecond reading to Stopwatch; Begin resets before starting, so each
 * Begin/End pair times one interval.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class Timer : Stopwatch
{
    public string name;
    public Timer()
    {
    }

    public static Timer Create(string _name)
    {
        Timer lResult = new Timer();
        lResult.name = _name;

        return lResult;
    }
    public float milliseconds { get { return ElapsedTicks * TicksToMilliseconds; } }

    public void Begin()
    {
        Reset();
        Start();
    }
    public void End()
    {
        Stop();
    }

    /// <summary>
    /// At 10,000,000 ticks per second, one tick is 0.0001 ms.
    /// </summary>
    static float TicksToMilliseconds = 1000f / Stopwatch.Frequency;
}
