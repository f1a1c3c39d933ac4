/*
 * Adapts a Slate Cutscene on the same GameObject to play, stop and pause calls, and records each
 * instance in a static registry keyed by GameObject name. Pausing follows the OutcastBridge pause
 * event, which is subscribed only if the bridge instance exists at Start.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Slate;
using UnityEngine;

public class LegacyCutScene : MonoBehaviour
{
    public static Dictionary<string, LegacyCutScene> CutScenes = new Dictionary<string, LegacyCutScene>();

    [System.NonSerialized]
    public Cutscene cutScene;

    void Awake()
    {
        cutScene = GetComponent<Cutscene>();

        if (cutScene)
        {
            // Dictionary.Add throws if another cutscene with the same GameObject name is already
            // registered.
            CutScenes.Add(name, this);
        }
        else
        {
            UnityEngine.Debug.LogError("Missing SLATE.Cutscene component");
        }
    }

    void Start()
    {
        if (OutcastBridge.Instance != null)
        {
            OutcastBridge.OnPauseEvent += OnPause;
        }
    }

    void OnDestroy()
    {
        // Removing a handler that was never added leaves the event unchanged, so this is done
        // unconditionally.
        OutcastBridge.OnPauseEvent -= OnPause;
        CutScenes.Remove(name);
    }

    public void OnLoaded()
    {
    }

    public void OnStarted()
    {
        if (cutScene != null)
        {
            cutScene.Play();

			Slate.DirectorCamera.current.cam.nearClipPlane = 0.05f;
        }
    }

    public void OnStopped()
    {
        if (cutScene && cutScene.isActive)
        {
            cutScene.Stop();
        }
    }

    public void OnPause(bool pause)
    {
        if (cutScene)
        {
            if (pause)
                cutScene.Pause();
            else
                cutScene.Resume();
        }
    }
    
    /// <summary>
    /// Calls to this method are dropped at compile time unless DEBUG is defined.
    /// </summary>
    [Conditional("DEBUG")] 
    void Log(string msg)
    {
        System.Console.WriteLine(msg);
    }
}
