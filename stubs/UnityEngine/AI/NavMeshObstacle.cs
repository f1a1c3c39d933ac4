// Stand-in for UnityEngine.AI.NavMeshObstacle and NavMeshObstacleShape (Unity engine): see README.md.
namespace UnityEngine.AI
{
    /// <summary>
    /// Holds settings only; nothing is carved or avoided here.
    /// </summary>
    public sealed class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
        public float carvingMoveThreshold { get; set; } = 0.1f;
        public float carvingTimeToStationary { get; set; } = 0.5f;
    }

    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1
    }
}
