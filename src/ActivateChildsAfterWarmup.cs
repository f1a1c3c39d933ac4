/*
 * Activates every direct child when the warmup-end event fires, then leaves them active.
 */
using UnityEngine;

public class ActivateChildsAfterWarmup : MonoBehaviour 
{
    void Awake()
    {
        WarmUp.OnWarmupEndEvent += OnWarmupEnd;
    }

    void OnWarmupEnd()
    {
        foreach (Transform subRoot in transform)
        {
            subRoot.gameObject.SetActive(true);
        }
    }
    void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling back into this destroyed component.
        WarmUp.OnWarmupEndEvent -= OnWarmupEnd;
    }
}
