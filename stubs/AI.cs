// Stand-in for the game engine's navigation (UnityEngine.AI): no navmesh is baked; an agent walks
// straight toward its destination on the horizontal plane, turning to face where it goes.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape { Capsule }

    public sealed class NavMeshAgent : Behaviour
    {
        internal static readonly List<NavMeshAgent> all = new List<NavMeshAgent>();
        private Vector3 target;
        private bool hasPath;

        public NavMeshAgent()
        {
            all.Add(this);
        }

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }

        /// <summary>The target set last, or the agent's own position when it has no path.</summary>
        public Vector3 destination { get { return this.hasPath ? this.target : this.transform.position; } }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            this.hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            this.hasPath = false;
        }

        internal static void StepAll()
        {
            all.RemoveAll(a => a.destroyed);
            float step = Time.deltaTime;
            foreach (NavMeshAgent agent in all.ToArray())
            {
                if (!Alive(agent) || !agent.enabled || !agent.gameObjectField.activeInHierarchy || agent.gameObjectField.IsAsset || step == 0f)
                {
                    continue;
                }
                Vector3 position = agent.transform.position;
                Vector3 way = new Vector3(agent.target.x - position.x, 0f, agent.target.z - position.z);
                float distance = way.magnitude;
                if (agent.isStopped || !agent.hasPath || distance < 1E-04f)
                {
                    agent.velocity = Vector3.zero;
                    continue;
                }
                Vector3 move = distance <= agent.speed * step ? way : way / distance * (agent.speed * step);
                agent.transform.position = position + move;
                agent.velocity = move / step;
                agent.transform.rotation = Quaternion.RotateTowards(agent.transform.rotation, Quaternion.LookRotation(way), agent.angularSpeed * step);
            }
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; }
        public float height { get; set; } = 1f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
    }
}
