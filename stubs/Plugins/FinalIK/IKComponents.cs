// Stand-in for the FinalIK components AimIK, LookAtIK, LimbIK, FullBodyBipedIK, GrounderFBBIK, GrounderIK, HandPoser (RootMotion FinalIK): see README.md.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();

        public IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class LookAtIK : MonoBehaviour
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        public IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class LimbIK : MonoBehaviour
    {
        public IKSolverLimb solver = new IKSolverLimb();
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public bool fixTransforms = true;
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }

    public class GrounderFBBIK : MonoBehaviour
    {
        public float weight = 1f;
        public FullBodyBipedIK ik;
        public Grounding solver = new Grounding();

        public void ResetPosition()
        {
        }

        /// <summary>
        /// Empty in this stub, so nothing is grounded; the FinalIK grounders raycast against
        /// solver.layers and offset the pelvis and feet every frame.
        /// </summary>
        public void Update()
        {
        }
    }

    public class GrounderIK : MonoBehaviour
    {
        public Grounding solver = new Grounding();

        public void Update()
        {
        }
    }

    public class HandPoser : MonoBehaviour
    {
        public float weight;
        public bool fixTransforms = true;
        public Transform poseRoot;
    }
}
