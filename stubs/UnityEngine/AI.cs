// Stand-in for Unity's navigation (not Unity's code): named areas, and agents that walk straight over a flat floor.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        internal static readonly Dictionary<string, int> areas = new Dictionary<string, int> { ["Walkable"] = 0, ["Not Walkable"] = 1, ["Jump"] = 2 };
        public static int GetAreaFromName(string areaName) => areas.TryGetValue(areaName, out int area) ? area : -1;
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public int areaMask = -1;
        public bool isStopped;
        Vector3 destination;
        bool hasPath;

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool pathPending => false;
        public Vector3 velocity { get; set; }
        public float remainingDistance => hasPath ? Flat(destination - transform.position).magnitude : 0f;
        /// <summary>
        /// The agent moves straight toward the destination at full speed, ignoring walls and
        /// areaMask. Unity's agent follows a computed path around obstacles and accelerates.
        /// </summary>
        public Vector3 desiredVelocity => hasPath && !isStopped ? Vector3.ClampMagnitude(Flat(destination - transform.position) * 1e4f, speed) : Vector3.zero;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return hasPath = true;
        }

        public void ResetPath() => hasPath = false;

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        internal override void Tick(float dt)
        {
            Vector3 step = Vector3.ClampMagnitude(desiredVelocity * dt, remainingDistance);
            transform.position = transform.position + step;
            velocity = step / dt;
        }
    }
}
