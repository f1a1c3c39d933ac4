// Stand-in for Slate.DirectorCamera (Slate cinematic sequencer): see README.md.
using UnityEngine;

namespace Slate
{
    public class DirectorCamera : MonoBehaviour
    {
        static DirectorCamera sCurrent;

        // The scene's, else made on first use, as Slate does.
        public static DirectorCamera current
        {
            get
            {
                if (sCurrent == null)
                {
                    sCurrent = FindObjectOfType<DirectorCamera>();
                }
                if (sCurrent == null)
                {
                    GameObject go = new GameObject("DirectorCamera");
                    go.AddComponent<Camera>();
                    sCurrent = go.AddComponent<DirectorCamera>();
                }
                return sCurrent;
            }
        }

        // As Slate's Enable and Disable: the behaviours under the director camera (the render camera and what it carries).
        internal void Activate(bool active)
        {
            foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>())
            {
                behaviour.enabled = active;
            }
        }

        public Camera cam
        {
            get { return GetComponent<Camera>(); }
        }
    }
}
