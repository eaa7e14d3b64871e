// Stand-in for the game engine's navigation (UnityEngine.AI): no navmesh is baked; an agent walks
// straight toward its destination on the horizontal plane, turning to face where it goes, with its
// feet on the floor under it, and stops at the edge of an enabled obstacle. A destination on another
// storey is reached by way of the flights of stairs the host names, as a path on a baked navmesh
// would lead: to the near end of a flight on the agent's storey, along it, then on.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape { Capsule }

    public sealed class NavMeshAgent : Behaviour
    {
        internal static readonly List<NavMeshAgent> all = new List<NavMeshAgent>();
        private const float Storey = 2f, FlightHalfWidth = 1.5f, AtEnd = 0.1f;

        /// <summary>The flights of stairs, each by the ends of its middle line; the host names them with the level.</summary>
        internal static (Vector3 lower, Vector3 upper)[] flights = Array.Empty<(Vector3, Vector3)>();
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
                Vector3 waypoint = agent.Waypoint(position);
                Vector3 way = new Vector3(waypoint.x - position.x, 0f, waypoint.z - position.z);
                float distance = way.magnitude;
                if (agent.isStopped || !agent.hasPath || distance < 1E-04f)
                {
                    agent.velocity = Vector3.zero;
                    agent.transform.position = agent.OnFloor(position);
                    continue;
                }
                Vector3 move = distance <= agent.speed * step ? way : way / distance * (agent.speed * step);
                Vector3 moved = agent.OnFloor(agent.KeptOut(position, position + move));
                agent.transform.position = moved;
                agent.velocity = new Vector3(moved.x - position.x, 0f, moved.z - position.z) / step;
                agent.transform.rotation = Quaternion.RotateTowards(agent.transform.rotation, Quaternion.LookRotation(way), agent.angularSpeed * step);
            }
        }

        /// <summary>
        /// Where the agent walks now: on a flight, on to its end toward the destination's storey;
        /// on the destination's storey, straight to it; else to the near end, on its own storey, of
        /// the flight that leads closest to that storey, or along the flight from that end.
        /// </summary>
        private Vector3 Waypoint(Vector3 position)
        {
            foreach ((Vector3 lower, Vector3 upper) in flights)
            {
                if (Along(position, lower, upper) && !Along(this.target, lower, upper))
                {
                    return Math.Abs(this.target.y - upper.y) < Math.Abs(this.target.y - lower.y) ? upper : lower;
                }
            }
            if (Math.Abs(this.target.y - position.y) < Storey)
            {
                return this.target;
            }
            List<(Vector3 near, Vector3 far)> ends = new List<(Vector3, Vector3)>();
            foreach ((Vector3 lower, Vector3 upper) in flights)
            {
                ends.Add((lower, upper));
                ends.Add((upper, lower));
            }
            ends.RemoveAll(end => Math.Abs(end.near.y - position.y) >= Storey);
            float fewest = Math.Abs(this.target.y - position.y) - Storey;
            ends.ForEach(end => fewest = Math.Min(fewest, Math.Abs(this.target.y - end.far.y)));
            ends.RemoveAll(end => Math.Abs(this.target.y - end.far.y) > fewest + 0.1f);
            if (ends.Count == 0)
            {
                return this.target;
            }
            ends.Sort((a, b) => Flat(a.near - position).CompareTo(Flat(b.near - position)));
            return Flat(ends[0].near - position) < AtEnd ? ends[0].far : ends[0].near;
        }

        /// <summary>Whether a point is on a flight: over its steps, between its ends, at the height of the steps there.</summary>
        private static bool Along(Vector3 point, Vector3 lower, Vector3 upper)
        {
            Vector3 line = new Vector3(upper.x - lower.x, 0f, upper.z - lower.z), from = new Vector3(point.x - lower.x, 0f, point.z - lower.z);
            float s = (from.x * line.x + from.z * line.z) / (line.x * line.x + line.z * line.z);
            return Flat(point - lower) > AtEnd && Flat(point - upper) > AtEnd && s > 0f && s < 1f
                && (from - line * s).magnitude < FlightHalfWidth && Math.Abs(point.y - (lower.y + (upper.y - lower.y) * s)) < 1f;
        }

        private static float Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z).magnitude;
        }

        /// <summary>The point with its feet on the highest static collider under it that is at most a step above them.</summary>
        private Vector3 OnFloor(Vector3 point)
        {
            float top = float.MinValue;
            foreach (Collider collider in Collider.Live())
            {
                Bounds bounds = collider.WorldBounds();
                if (bounds.min.x <= point.x && bounds.max.x >= point.x && bounds.min.z <= point.z && bounds.max.z >= point.z
                    && bounds.max.y <= point.y + Physics.StepHeight && bounds.max.y > top && collider.AttachedBody is null)
                {
                    top = bounds.max.y;
                }
            }
            return top > float.MinValue ? new Vector3(point.x, top, point.z) : point;
        }

        /// <summary>
        /// Where a move from one point to another ends when it would come closer to an enabled
        /// obstacle at its height than their two radii: on that edge, or where it started if it
        /// was already nearer.
        /// </summary>
        private Vector3 KeptOut(Vector3 from, Vector3 to)
        {
            float scale = Math.Abs(this.transform.lossyScale.x);
            foreach (NavMeshObstacle obstacle in Engine.Live<NavMeshObstacle>())
            {
                if (!obstacle.enabled || obstacle.gameObjectField == this.gameObjectField)
                {
                    continue;
                }
                Vector3 size = obstacle.transform.lossyScale;
                Vector3 center = obstacle.transform.position + Vector3.Scale(size, obstacle.center);
                float half = obstacle.height * Math.Abs(size.y) / 2f, reach = obstacle.radius * Math.Abs(size.x) + this.radius * scale;
                if (center.y - half > to.y + this.height * scale || center.y + half < to.y)
                {
                    continue;
                }
                Vector3 offset = new Vector3(to.x - center.x, 0f, to.z - center.z), before = new Vector3(from.x - center.x, 0f, from.z - center.z);
                float keep = Math.Min(reach, before.magnitude);
                if (offset.magnitude < keep)
                {
                    Vector3 side = (offset.magnitude > 1E-04f ? offset : before).normalized * keep;
                    to = new Vector3(center.x + side.x, to.y, center.z + side.z);
                }
            }
            return to;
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
