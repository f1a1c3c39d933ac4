// Stand-in for the FinalIK interaction objects InteractionObject and InteractionTarget (RootMotion FinalIK): see README.md.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    // What an interaction does is its events (prefab data): when the interaction's time passes
    // an event's time, the InteractionSystem picks up and/or pauses. The default is one pause at
    // mid-length (a drop, a give, a two-hand pick-up); a one-hand pick-up prefab sets pickUp too.
    public class InteractionObject : MonoBehaviour
    {
        public float length = 1f;
        public Transform otherTargetsRoot;
        public InteractionEvent[] events = { new InteractionEvent { time = 0.5f, pause = true } };

        public Transform targetsRoot
        {
            get { return otherTargetsRoot != null ? otherTargetsRoot : transform; }
        }

        public void Initiate()
        {
        }

        [Serializable]
        public class InteractionEvent
        {
            public float time;
            public bool pause;
            public bool pickUp;
        }
    }

    public class InteractionTarget : MonoBehaviour
    {
        public Transform pivot;
        public bool rotateOnce = true;
    }
}
