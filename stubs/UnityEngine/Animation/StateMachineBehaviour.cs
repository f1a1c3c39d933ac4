// Stand-in for UnityEngine.StateMachineBehaviour (Unity engine): see README.md.
namespace UnityEngine
{
    // The Animator stand-in calls these for the states that the host declares and enters (see Animator).
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }

        // Each Animator has its own behaviour instances, as in Unity: a copied Animator copies them.
        internal StateMachineBehaviour EngineCopy()
        {
            return (StateMachineBehaviour)MemberwiseClone();
        }
    }
}
