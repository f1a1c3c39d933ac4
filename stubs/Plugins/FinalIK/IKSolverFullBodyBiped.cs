// Stand-in for the FinalIK full body solver IKSolverFullBodyBiped and its parts (RootMotion FinalIK): see README.md.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverFullBodyBiped : IKSolver
    {
        public Transform rootNode;
        public IKEffector leftHandEffector = new IKEffector();
        public IKEffector rightHandEffector = new IKEffector();
        public IKEffector leftFootEffector = new IKEffector();
        public IKEffector rightFootEffector = new IKEffector();
        public FBIKChain leftArmChain = new FBIKChain();
        public FBIKChain rightArmChain = new FBIKChain();
        public IKMappingBone headMapping = new IKMappingBone();

        /// <summary>
        /// Unlike FinalIK, which builds every chain, effector and bone mapping from references,
        /// this sets only rootNode and the four limb effectors' bones; the arm chains and
        /// headMapping keep their defaults.
        /// </summary>
        public void SetToReferences(BipedReferences references, Transform rootBone)
        {
            rootNode = rootBone;
            leftHandEffector.bone = references.leftHand;
            rightHandEffector.bone = references.rightHand;
            leftFootEffector.bone = references.leftFoot;
            rightFootEffector.bone = references.rightFoot;
        }
    }

    [Serializable]
    public class IKEffector
    {
        public Transform bone;
        public Transform target;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public float positionWeight;
        public float rotationWeight;
    }

    [Serializable]
    public class FBIKChain
    {
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    [Serializable]
    public class IKConstraintBend
    {
        public Transform bendGoal;
        public float weight;
    }

    [Serializable]
    public class IKMappingBone
    {
        public float maintainRotationWeight;
    }

    [Serializable]
    public class BipedReferences
    {
        public Transform root;
        public Transform pelvis;
        public Transform leftThigh;
        public Transform leftCalf;
        public Transform leftFoot;
        public Transform rightThigh;
        public Transform rightCalf;
        public Transform rightFoot;
        public Transform leftUpperArm;
        public Transform leftForearm;
        public Transform leftHand;
        public Transform rightUpperArm;
        public Transform rightForearm;
        public Transform rightHand;
        public Transform head;
        public Transform[] spine = new Transform[0];
    }
}
