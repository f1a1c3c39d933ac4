// Stand-in for GEAnim (GUI Animator for Unity UI): see README.md.
using System;
using UnityEngine;

// No tween plays headless. MoveIn shows the element; after MoveOut the caller hides it when the
// out time (m_ScaleOut.Time) has passed, as InOutAnimation does, so MoveOut leaves it active.
public class GEAnim : MonoBehaviour
{
    public Scale m_ScaleIn = new Scale();
    public Scale m_ScaleOut = new Scale();

    public void MoveIn()
    {
        gameObject.SetActive(true);
    }

    public void MoveOut()
    {
    }

    [Serializable]
    public class Scale
    {
        public float Time = 0.5f;
    }
}
