// Stand-in for RootMotion.Dynamics.PuppetMaster (RootMotion PuppetMaster): see README.md.
using System;
using UnityEngine;

namespace RootMotion.Dynamics
{
    // No ragdoll physics headless: it holds its mode and state; Kill makes it Dead.
    public class PuppetMaster : MonoBehaviour
    {
        public delegate void UpdateDelegate();

        public enum Mode
        {
            Active,
            Disabled
        }

        public enum State
        {
            Alive,
            Dead,
            Frozen
        }

        [Serializable]
        public struct StateSettings
        {
            public static StateSettings Default
            {
                get { return new StateSettings(); }
            }
        }

        public Mode mode;
        public State state;
        public bool enableStoreTargetMappedState = true;
        public UpdateDelegate OnPostInitiate;

        // Initiation is done at Start, as in PuppetMaster.
        void Start()
        {
            if (OnPostInitiate != null)
            {
                OnPostInitiate();
            }
        }

        public void Kill(StateSettings stateSettings)
        {
            state = State.Dead;
        }
    }
}
