// Stand-in for the game engine's physics (UnityEngine.Physics, colliders, Rigidbody): plain ray,
// sphere and overlap tests over the colliders' world bounds (overlaps give the nearest first), and
// bodies that move by their velocity, fall, land on what is below them, step up onto a fixed collider
// no more than a stair step above their feet and report OnCollisionEnter. No other contact solving.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete, Continuous }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum ForceMode { Acceleration, VelocityChange }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Transform transform { get; internal set; }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        private static List<Collider> live = new List<Collider>();
        private static int liveVersion = -1;
        private bool enabledField = true;
        private Bounds cachedBounds;
        private int cachedStamp = -1;

        public Collider()
        {
            all.Add(this);
        }

        public bool enabled
        {
            get { return this.enabledField; }
            set
            {
                this.enabledField = value;
                Engine.structureVersion++;
            }
        }

        public Bounds bounds { get { return this.WorldBounds(); } }

        /// <summary>The world bounds, made again only when the transform or the shape changed.</summary>
        internal Bounds WorldBounds()
        {
            this.transform.Refresh();
            if (this.cachedStamp != this.transform.stamp)
            {
                this.cachedBounds = this.ShapeBounds();
                this.cachedStamp = this.transform.stamp;
            }
            return this.cachedBounds;
        }

        internal void Reshaped()
        {
            this.cachedStamp = -1;
        }

        /// <summary>Sets a shape value and lets the bounds be made again.</summary>
        internal void Reshape<T>(ref T field, T value)
        {
            field = value;
            this.Reshaped();
        }

        internal virtual Bounds ShapeBounds()
        {
            return this.BoxBounds(Vector3.zero, Vector3.one);
        }

        internal Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 local = center + Vector3.Scale(size * 0.5f, new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f));
                Vector3 world = this.transform.position + Quaternion.Rotate(this.transform.rotation, Vector3.Scale(this.transform.lossyScale, local));
                min = new Vector3(Math.Min(min.x, world.x), Math.Min(min.y, world.y), Math.Min(min.z, world.z));
                max = new Vector3(Math.Max(max.x, world.x), Math.Max(max.y, world.y), Math.Max(max.z, world.z));
            }
            return new Bounds(min, max);
        }

        internal bool Counts
        {
            get { return Alive(this) && this.enabledField && this.gameObjectField.activeInHierarchy && !this.gameObjectField.IsAsset; }
        }

        /// <summary>The body this collider moves with: the first Rigidbody on it or a parent.</summary>
        internal Rigidbody AttachedBody
        {
            get
            {
                for (Transform t = this.transform; t is not null; t = t.parentField)
                {
                    Rigidbody body = t.gameObjectField.GetComponent<Rigidbody>();
                    if (body is not null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>The colliders that count, made again whenever objects change; callers check the layer.</summary>
        internal static List<Collider> Live()
        {
            if (liveVersion != Engine.structureVersion)
            {
                all.RemoveAll(c => c.destroyed);
                live = all.FindAll(c => c.Counts);
                liveVersion = Engine.structureVersion;
            }
            return live;
        }

        internal bool OnLayer(int layerMask)
        {
            return (layerMask & (1 << this.gameObjectField.layer)) != 0;
        }
    }

    public class BoxCollider : Collider
    {
        internal Vector3 center, size = Vector3.one;

        internal override Bounds ShapeBounds()
        {
            return this.BoxBounds(this.center, this.size);
        }
    }

    public class SphereCollider : Collider
    {
        private float radiusField = 0.5f;
        private Vector3 centerField;

        public float radius
        {
            get { return this.radiusField; }
            set { this.Reshape(ref this.radiusField, value); }
        }

        public Vector3 center
        {
            get { return this.centerField; }
            set { this.Reshape(ref this.centerField, value); }
        }

        internal override Bounds ShapeBounds()
        {
            Vector3 scale = this.transform.lossyScale;
            float radius = this.radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            Vector3 middle = this.transform.position + Quaternion.Rotate(this.transform.rotation, Vector3.Scale(scale, this.center));
            return new Bounds(middle, middle).Grown(radius);
        }
    }

    public class CapsuleCollider : Collider
    {
        private float radiusField = 0.5f, heightField = 2f;
        private Vector3 centerField;

        public float radius
        {
            get { return this.radiusField; }
            set { this.Reshape(ref this.radiusField, value); }
        }

        public float height
        {
            get { return this.heightField; }
            set { this.Reshape(ref this.heightField, value); }
        }

        public Vector3 center
        {
            get { return this.centerField; }
            set { this.Reshape(ref this.centerField, value); }
        }

        internal override Bounds ShapeBounds()
        {
            return this.BoxBounds(this.center, new Vector3(this.radius * 2f, Math.Max(this.height, this.radius * 2f), this.radius * 2f));
        }
    }

    public class Physics
    {
        /// <summary>
        /// Gravity is fixed and cannot be set in this stub, while Unity's Physics.gravity has a
        /// setter and (0, -9.81, 0) is only its default.
        /// </summary>
        public static Vector3 gravity { get { return new Vector3(0f, -9.81f, 0f); } }

        /// <summary>How far above its feet a moving body or agent still gets onto a fixed collider, as over a stair edge.</summary>
        internal const float StepHeight = 0.35f;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, 0f, direction, out _, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            return Fill(position, results, layerMask, bounds => (Clamp(position, bounds) - position).magnitude <= radius);
        }

        /// <summary>
        /// This stub ignores the orientation and tests an axis-aligned box, while Unity rotates the
        /// box by it.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask)
        {
            Bounds box = new Bounds(center - halfExtents, center + halfExtents);
            return Fill(center, results, mask, bounds => box.Intersects(bounds));
        }

        /// <summary>Fills the buffer with the colliders met, nearest to the centre first; gives the count.</summary>
        private static int Fill(Vector3 center, Collider[] results, int layerMask, Func<Bounds, bool> meets)
        {
            List<Collider> met = Collider.Live().FindAll(c => c.OnLayer(layerMask) && meets(c.WorldBounds()));
            met.Sort((a, b) => (Clamp(center, a.WorldBounds()) - center).magnitude.CompareTo((Clamp(center, b.WorldBounds()) - center).magnitude));
            int count = Math.Min(met.Count, results.Length);
            met.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>
        /// The nearest collider met by a ray, or by a sphere swept along it (the bounds grown by its
        /// radius). Colliders the cast starts inside are not met, as in the engine.
        /// </summary>
        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 unit = direction.normalized;
            if (unit == Vector3.zero)
            {
                return false;
            }
            Collider nearest = null;
            float nearestDistance = maxDistance;
            Vector3 nearestNormal = Vector3.zero;
            foreach (Collider collider in Collider.Live())
            {
                if (!collider.OnLayer(layerMask))
                {
                    continue;
                }
                Bounds bounds = collider.WorldBounds().Grown(radius);
                if (bounds.Contains(origin) || !Slab(origin, unit, bounds, out float distance, out Vector3 normal) || distance > nearestDistance)
                {
                    continue;
                }
                nearest = collider;
                nearestDistance = distance;
                nearestNormal = normal;
            }
            if (nearest == null)
            {
                return false;
            }
            Vector3 point = origin + unit * nearestDistance;
            Rigidbody body = nearest.AttachedBody;
            hitInfo = new RaycastHit
            {
                transform = body is not null ? body.transform : nearest.transform,
                point = radius > 0f ? Clamp(point, nearest.WorldBounds()) : point,
                normal = nearestNormal
            };
            return true;
        }

        private static bool Slab(Vector3 origin, Vector3 unit, Bounds bounds, out float distance, out Vector3 normal)
        {
            float enter = float.MinValue, exit = float.MaxValue;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(origin, axis), d = Axis(unit, axis), min = Axis(bounds.min, axis), max = Axis(bounds.max, axis);
                if (Math.Abs(d) < 1E-09f)
                {
                    if (o < min || o > max)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float near = (min - o) / d, far = (max - o) / d;
                float side = -1f;
                if (near > far)
                {
                    (near, far) = (far, near);
                    side = 1f;
                }
                if (near > enter)
                {
                    enter = near;
                    normal = new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f);
                }
                exit = Math.Min(exit, far);
            }
            distance = enter;
            return enter <= exit && enter >= 0f;
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }

        internal static Vector3 Clamp(Vector3 point, Bounds bounds)
        {
            return new Vector3(
                Mathf.Clamp(point.x, bounds.min.x, bounds.max.x),
                Mathf.Clamp(point.y, bounds.min.y, bounds.max.y),
                Mathf.Clamp(point.z, bounds.min.z, bounds.max.z));
        }
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();
        private const float Friction = 0.6f;
        internal bool resting;

        public Rigidbody()
        {
            all.Add(this);
        }

        /// <summary>
        /// Mass is only stored in this stub, and the stepping never reads it.
        /// </summary>
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        /// <summary>
        /// Collision detection mode and interpolation are only stored in this stub, while Unity
        /// uses them for continuous collision checks and for smoothing the rendered pose.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            this.velocity += mode == ForceMode.Acceleration ? force * Time.deltaTime : force;
        }

        /// <summary>
        /// This stub sets the rotation at once, while Unity applies MoveRotation during the next
        /// physics step, and for a kinematic body interpolates toward it.
        /// </summary>
        public void MoveRotation(Quaternion rotation)
        {
            this.transform.rotation = rotation;
        }

        /// <summary>
        /// Moves every awake, non-kinematic body by its velocity; a body coming down onto a
        /// collider, or onto a fixed one whose top is at most a step above its feet, stops on its
        /// top and, once per landing, tells its behaviours. So a body also keeps to what it rests on when its
        /// own collider grows or shrinks a little.
        /// </summary>
        internal static void StepAll()
        {
            all.RemoveAll(b => b.destroyed);
            float step = Time.deltaTime;
            foreach (Rigidbody body in all.ToArray())
            {
                if (!Alive(body) || body.isKinematic || !body.gameObjectField.activeInHierarchy || body.gameObjectField.IsAsset || step == 0f)
                {
                    body.resting &= step == 0f;
                    continue;
                }
                Vector3 velocity = body.velocity + (body.useGravity ? Physics.gravity * step : Vector3.zero);
                Vector3 move = velocity * step;
                List<Collider> own = body.OwnColliders();
                body.transform.position += move;
                Collider ground = null;
                if (move.y < 0f && own.Count > 0)
                {
                    Bounds bounds = Union(own);
                    float bottom = bounds.min.y, top = float.MinValue;
                    foreach (Collider other in Collider.Live())
                    {
                        if (own.Contains(other) || other.AttachedBody == body)
                        {
                            continue;
                        }
                        Bounds below = other.WorldBounds();
                        bool under = below.min.x <= bounds.max.x && below.max.x >= bounds.min.x && below.min.z <= bounds.max.z && below.max.z >= bounds.min.z;
                        float reach = other.AttachedBody is null ? Math.Max(-move.y, Physics.StepHeight) : -move.y + 1E-04f;
                        if (under && below.max.y <= bottom + reach && below.max.y >= bottom && below.max.y > top)
                        {
                            top = below.max.y;
                            ground = other;
                        }
                    }
                    if (ground != null)
                    {
                        body.transform.position += new Vector3(0f, top - bottom, 0f);
                        velocity.y = 0f;
                        Vector3 sliding = new Vector3(velocity.x, 0f, velocity.z);
                        float slow = Friction * -Physics.gravity.y * step;
                        sliding = sliding.magnitude > slow ? sliding - sliding.normalized * slow : Vector3.zero;
                        velocity = new Vector3(sliding.x, 0f, sliding.z);
                    }
                }
                body.velocity = velocity;
                bool landed = ground != null && !body.resting;
                body.resting = ground != null;
                if (landed)
                {
                    // This stub sends the collision only to the moving body's own behaviours,
                    // while Unity sends OnCollisionEnter to the scripts on both objects that meet.
                    Collision collision = new Collision { transform = ground.AttachedBody is Rigidbody other ? other.transform : ground.transform };
                    foreach (Component component in body.gameObjectField.components.ToArray())
                    {
                        // This stub skips disabled behaviours, while Unity sends collision
                        // messages to disabled MonoBehaviours as well, so that a script can enable
                        // itself in response.
                        if (component is MonoBehaviour behaviour && behaviour.enabled)
                        {
                            Engine.Send(behaviour, "OnCollisionEnter", collision);
                        }
                    }
                }
            }
        }

        private List<Collider> OwnColliders()
        {
            List<Collider> own = new List<Collider>();
            void Collect(Transform t)
            {
                if (!t.gameObjectField.activeSelfField)
                {
                    return;
                }
                foreach (Component component in t.gameObjectField.components)
                {
                    if (component is Collider collider && collider.Counts)
                    {
                        own.Add(collider);
                    }
                }
                foreach (Transform child in t.children)
                {
                    if (child.gameObjectField.GetComponent<Rigidbody>() is null)
                    {
                        Collect(child);
                    }
                }
            }
            Collect(this.transform);
            return own;
        }

        private static Bounds Union(List<Collider> colliders)
        {
            Bounds union = colliders[0].WorldBounds();
            foreach (Collider collider in colliders)
            {
                Bounds bounds = collider.WorldBounds();
                union = new Bounds(
                    new Vector3(Math.Min(union.min.x, bounds.min.x), Math.Min(union.min.y, bounds.min.y), Math.Min(union.min.z, bounds.min.z)),
                    new Vector3(Math.Max(union.max.x, bounds.max.x), Math.Max(union.max.y, bounds.max.y), Math.Max(union.max.z, bounds.max.z)));
            }
            return union;
        }
    }
}
