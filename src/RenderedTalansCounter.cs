/*
 * Counts this object's renders by Cameraman's X-ray camera in a shared static counter.
 */
using UnityEngine;

public class RenderedTalansCounter : MonoBehaviour
{
    void OnWillRenderObject()
    {
        if (Camera.current == Cameraman.Instance.XRayCamera)
        {
            Actor.NumberSoldiersRenderedCounter++;
        }
    }
}
