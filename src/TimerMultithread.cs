/*
 * A named Stopwatch whose Begin clears earlier time before starting, so End leaves the length of a
 * single interval.
 */
using System.Diagnostics;
using UnityEngine;

public class TimerMultithread : Stopwatch
{
    public string name;
    public TimerMultithread()
    {
    }

    public static TimerMultithread Create(string _name)
    {
        TimerMultithread lResult = new TimerMultithread();
        lResult.name = _name;

        return lResult;
    }
    /// <summary>
    /// Raw ticks times TicksToMilliseconds; for example, 5,000 ticks at 1,000,000 per second give 5
    /// ms.
    /// </summary>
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

    static float TicksToMilliseconds = 1000f / Stopwatch.Frequency;
}
