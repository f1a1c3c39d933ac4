namespace Behaviour
{
    // Behaviours of an actor in the plugin (OutcastBridge.EnableBehavior): held in place, or moving on its own.
    public enum BehaviourType
    {
        Constraint = 0,
        Move = 1
    }
}
