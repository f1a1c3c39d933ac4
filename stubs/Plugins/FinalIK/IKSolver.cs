// Stand-in for the FinalIK solvers IKSolver, IKSolverAim, IKSolverLookAt, IKSolverLimb (RootMotion FinalIK): see README.md.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    // The solvers hold their settings; headless, Update() moves no bone.
    [Serializable]
    public class IKSolver
    {
        public float IKPositionWeight = 1f;

        /// <summary>
        /// Empty in this stub; FinalIK's Initiate builds the solver's bone data under root.
        /// </summary>
        public void Initiate(Transform root)
        {
        }

        public void Update()
        {
        }

        [Serializable]
        public class Bone
        {
            public Transform transform;
            public float weight = 1f;

            public Bone()
            {
            }

            public Bone(Transform transform)
            {
                this.transform = transform;
            }
        }
    }

    [Serializable]
    public class IKSolverAim : IKSolver
    {
        public Transform target;
        public Transform poleTarget;
        public Transform transform;
        public float poleWeight;
        public Bone[] bones = new Bone[0];
    }

    [Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
        public float bodyWeight = 0.5f;
        public float headWeight = 0.5f;
        public float eyesWeight = 1f;
        public LookAtBone head = new LookAtBone();
        public LookAtBone[] spine = new LookAtBone[0];
        public LookAtBone[] eyes = new LookAtBone[0];

        [Serializable]
        public class LookAtBone : Bone
        {
        }
    }

    [Serializable]
    public class IKSolverLimb : IKSolver
    {
    }
}
