// Stand-in for the game engine's rendering and animation (renderers, meshes with named blend
// shapes, materials, sprites, cameras, particle systems, Animator). Nothing is drawn: each holds what
// is set on it. The Animator keeps its parameters, writes its bones' rest pose each frame as its
// clips would, and calls the animation events the host attaches to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [NonSerialized] private Material materialInstance;

        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material
        {
            // A new Material with no colors or floats set is made on first use. Unity instead
            // returns a copy of the renderer's shared material.
            get { return this.materialInstance ??= new Material(); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private float[] weights = new float[0];
        private Mesh mesh;

        public Mesh sharedMesh
        {
            get { return this.mesh; }
            set
            {
                this.mesh = value;
                // Setting a null mesh throws here, because value.shapes is read, unlike Unity,
                // which accepts null.
                this.weights = new float[value.shapes.Length];
            }
        }

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < this.weights.Length ? this.weights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= 0 && index < this.weights.Length)
            {
                this.weights[index] = value;
            }
        }
    }

    public class Mesh : Object
    {
        internal string[] shapes = new string[0];

        public int GetBlendShapeIndex(string blendShapeName)
        {
            return Array.IndexOf(this.shapes, blendShapeName);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetColor(string name, Color value) { this.colors[name] = value; }
        public void SetFloat(string name, float value) { this.floats[name] = value; }
        public Color GetColor(string name) { return this.colors.TryGetValue(name, out Color value) ? value : Color.white; }
        public float GetFloat(string name) { return this.floats.TryGetValue(name, out float value) ? value : 0f; }
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Live<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        private float startSizeValue = 1f, startSpeedValue = 5f;
        internal bool playing;

        public MainModule main { get { return new MainModule(this); } }

        /// <summary>
        /// Play and Stop only set the playing flag. Unlike Unity, Play does not also start child
        /// particle systems.
        /// </summary>
        public void Play() { this.playing = true; }
        public void Stop() { this.playing = false; }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startSize
            {
                get { return this.system.startSizeValue; }
                // Only the constant is kept, unlike Unity's MinMaxCurve, which also carries a mode
                // and curves.
                set { this.system.startSizeValue = value.constant; }
            }

            public MinMaxCurve startSpeed
            {
                get { return this.system.startSpeedValue; }
                set { this.system.startSpeedValue = value.constant; }
            }
        }

        public struct MinMaxCurve
        {
            /// <summary>
            /// constant cannot be set from outside here, unlike Unity, where it has a public
            /// setter.
            /// </summary>
            public float constant { get; private set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve { constant = constant };
            }
        }
    }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> all = new List<Animator>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<AnimationEvent, float> repeatTimers = new Dictionary<AnimationEvent, float>();
        private readonly List<(double at, AnimationEvent animationEvent)> scheduled = new List<(double, AnimationEvent)>();
        private readonly Dictionary<Transform, Quaternion> restPose = new Dictionary<Transform, Quaternion>();
        internal List<AnimationEvent> events = new List<AnimationEvent>();

        public Animator()
        {
            all.Add(this);
        }

        /// <summary>A stable hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        public bool GetBool(int id) { return this.bools.TryGetValue(id, out bool value) && value; }
        public void SetBool(int id, bool value) { this.bools[id] = value; }
        public float GetFloat(int id) { return this.floats.TryGetValue(id, out float value) ? value : 0f; }
        public void SetFloat(int id, float value) { this.floats[id] = value; }

        /// <summary>Moves the parameter toward the value, dampTime being how long that takes.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = this.GetFloat(id);
            this.floats[id] = dampTime <= 0f ? value : current + (value - current) * Math.Min(1f, deltaTime / dampTime);
        }

        /// <summary>
        /// A trigger that a host-attached clip answers is used up by it; any other stays set, as
        /// no transition consumes it.
        /// </summary>
        public void SetTrigger(int id)
        {
            bool consumed = false;
            foreach (AnimationEvent animationEvent in this.events)
            {
                if (animationEvent.trigger == id)
                {
                    this.scheduled.Add((Engine.time + animationEvent.delay, animationEvent));
                    consumed = true;
                }
            }
            this.bools[id] = !consumed;
        }

        private void Fire(AnimationEvent animationEvent)
        {
            foreach (Component component in this.gameObjectField.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && Alive(behaviour))
                {
                    Engine.Send(behaviour, animationEvent.function, animationEvent.argument);
                }
            }
        }

        /// <summary>
        /// The animation pass: every enabled animator puts its bones back in their rest pose and
        /// fires the events that are due.
        /// </summary>
        internal static void StepAll()
        {
            all.RemoveAll(a => a.destroyed);
            foreach (Animator animator in all.ToArray())
            {
                if (!Alive(animator) || !animator.enabled || !animator.gameObjectField.activeInHierarchy || animator.gameObjectField.IsAsset)
                {
                    continue;
                }
                animator.Pose(animator.transform);
                foreach (AnimationEvent animationEvent in animator.events)
                {
                    if (animationEvent.when == null)
                    {
                        continue;
                    }
                    float timer = 0f;
                    if (animationEvent.when(animator))
                    {
                        animator.repeatTimers.TryGetValue(animationEvent, out timer);
                        timer += Time.deltaTime;
                        if (timer >= animationEvent.every)
                        {
                            timer = 0f;
                            animator.Fire(animationEvent);
                        }
                    }
                    animator.repeatTimers[animationEvent] = timer;
                }
                foreach ((double at, AnimationEvent animationEvent) in animator.scheduled.ToArray())
                {
                    if (Engine.time >= at)
                    {
                        animator.scheduled.Remove((at, animationEvent));
                        animator.Fire(animationEvent);
                    }
                }
            }
        }

        private void Pose(Transform parent)
        {
            foreach (Transform bone in parent.children)
            {
                if (this.restPose.TryGetValue(bone, out Quaternion rest))
                {
                    bone.localRotation = rest;
                }
                else
                {
                    this.restPose[bone] = bone.localRotation;
                }
                this.Pose(bone);
            }
        }
    }

    /// <summary>
    /// Host side: an animation event standing in for a clip's. Either fired a delay after a trigger
    /// is set, or every so often while a condition on the parameters holds.
    /// </summary>
    internal sealed class AnimationEvent
    {
        internal int trigger;
        internal float delay, every;
        internal Func<Animator, bool> when;
        internal string function;
        internal int argument;
    }
}
