/*
 * Draws one line of frame time, frame rate and memory figures at the top-left of the screen, from
 * a smoothed per-frame delta.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

public class DisplayStats : MonoBehaviour
{
    float deltaTime = 0.0f;
    Rect rect;
    GUIStyle style;

    void Start()
    {
        int w = Screen.width;
        rect = new Rect(0, 0, w, 16);

        style = new GUIStyle();
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = 16;
        style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    }

    void Update()
    {
        // Exponential moving average: each frame moves 10% toward the newest delta, so an average
        // of 0.020 with a 0.030 frame becomes 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        // GC memory is divided by 1000000 while heap size below is divided by 1048576, so the two
        // MB figures use different units.
        float mono = System.GC.GetTotalMemory(false) / 1000000f;

        float ms = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;

        long usedHeapSizeLong = Profiler.usedHeapSizeLong;
        float usedHeapSizeFloat = usedHeapSizeLong / 1048576f; 

        string text = string.Format("{0:F02} ms {1:F02} fps GC={2:F02}MB USED={3:F02}MB", ms, fps, mono, usedHeapSizeFloat);
        GUI.Label(rect, text, style);
    }
}
