// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): see README.md.
namespace UnityEngine.AI
{
    // Plain ground everywhere: a path is the straight line to the destination, and each frame the agent
    // walks it at its speed until it is within stoppingDistance (acceleration and avoidance are not simulated).
    public sealed class NavMeshAgent : Behaviour
    {
        NavMeshPath m_Path = new NavMeshPath();
        bool m_HasPath;
        Vector3 m_Destination;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        /// <summary>
        /// Stored but never read: the agent keeps full speed up to stoppingDistance, whereas Unity
        /// slows it near the destination.
        /// </summary>
        public bool autoBraking { get; set; } = true;
        public int avoidancePriority { get; set; } = 50;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; private set; }

        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool hasPath { get { return m_HasPath; } }
        /// <summary>
        /// Always false, because the straight path is ready at once, whereas Unity computes paths
        /// over frames.
        /// </summary>
        public bool pathPending { get { return false; } }
        public bool isPathStale { get { return false; } }
        public NavMeshPath path { get { return m_Path; } }
        public NavMeshPathStatus pathStatus { get { return m_Path.m_Status; } }

        public float remainingDistance
        {
            get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                return false;
            }
            return SetPath(StraightPath(target));
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            NavMeshPath straight = StraightPath(targetPosition);
            path.m_Corners = straight.m_Corners;
            path.m_Status = straight.m_Status;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path.m_Status == NavMeshPathStatus.PathInvalid || path.m_Corners.Length == 0)
            {
                return false;
            }
            m_Path = new NavMeshPath();
            m_Path.m_Corners = (Vector3[])path.m_Corners.Clone();
            m_Destination = path.m_Corners[path.m_Corners.Length - 1];
            m_HasPath = true;
            return true;
        }

        public void ResetPath()
        {
            m_Path = new NavMeshPath();
            m_HasPath = false;
            velocity = Vector3.zero;
        }

        public void Stop()
        {
            isStopped = true;
        }

        /// <summary>
        /// Always moves the agent and returns true; Unity returns false when the new position is
        /// not near the NavMesh.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }

        NavMeshPath StraightPath(Vector3 target)
        {
            NavMeshPath straight = new NavMeshPath();
            straight.m_Corners = new Vector3[] { transform.position, target };
            return straight;
        }

        internal override void OnEngineUpdate()
        {
            velocity = Vector3.zero;
            float remaining = remainingDistance;
            if (!m_HasPath || isStopped || remaining <= stoppingDistance || Time.deltaTime <= 0f)
            {
                return;
            }
            Vector3 position = transform.position;
            Vector3 next = Vector3.MoveTowards(position, m_Destination, speed * Time.deltaTime);
            velocity = (next - position) / Time.deltaTime;
            transform.position = next;
        }

        // A disabled agent leaves the NavMesh and loses its path, as in Unity.
        internal override void OnEngineDisable()
        {
            ResetPath();
        }
    }
}
