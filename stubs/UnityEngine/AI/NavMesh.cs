// Stand-in for UnityEngine.AI.NavMesh, NavMeshHit, NavMeshPath and NavMeshPathStatus (Unity engine): see README.md.
namespace UnityEngine.AI
{
    // No baked navigation data: the ground is walkable everywhere and paths are straight lines.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            hit.m_Position = sourcePosition;
            return true;
        }
    }

    public struct NavMeshHit
    {
        internal Vector3 m_Position;

        public Vector3 position { get { return m_Position; } }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        internal NavMeshPathStatus m_Status;

        public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
        public NavMeshPathStatus status { get { return m_Status; } }
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathInvalid = 2
    }
}
