// Stand-in for the FinalIK grounding solver Grounding (RootMotion FinalIK): see README.md.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    // Never initiated headless, so pelvis stays null.
    [Serializable]
    public class Grounding
    {
        public LayerMask layers;
        public float maxDownStep = 0.5f;

        public Pelvis pelvis { get; private set; }

        public class Pelvis
        {
            public float heightOffset { get; private set; }
        }
    }
}
