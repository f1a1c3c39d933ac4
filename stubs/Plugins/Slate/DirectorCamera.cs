// Stand-in for Slate.DirectorCamera (Slate cinematic sequencer): see README.md.
using UnityEngine;

namespace Slate
{
    public class DirectorCamera : MonoBehaviour
    {
        static DirectorCamera sCurrent;

        // Made on first use, as Slate does.
        public static DirectorCamera current
        {
            get
            {
                if (sCurrent == null)
                {
                    GameObject go = new GameObject("DirectorCamera");
                    go.AddComponent<Camera>();
                    sCurrent = go.AddComponent<DirectorCamera>();
                }
                return sCurrent;
            }
        }

        public Camera cam
        {
            get { return GetComponent<Camera>(); }
        }
    }
}
