// The host side of the engine stand-in: what the program playing the engine's part (example/) calls
// to register and load scenes, make assets and placeholders, step frames, give input and read back
// what was played, logged or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    public readonly record struct PlayedSound(string Clip, string Source, float Volume, float MaxDistance, AudioSource From);

    public static class Host
    {
        public const float FrameLength = Engine.FrameLength;

        /// <summary>Destroys every object, kept ones and assets included, and clears input and logs.</summary>
        public static void Reset()
        {
            Engine.Reset();
        }

        public static void RegisterScene(int buildIndex, Action builder)
        {
            Engine.builders[buildIndex] = builder;
        }

        /// <summary>A new asset root: outside every scene, given no messages, kept across loads.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.asset = true;
            Engine.structureVersion++;
            return prefab;
        }

        public static void Step()
        {
            Engine.Step();
        }

        public static void Run(float seconds)
        {
            for (int frames = Mathf.CeilToInt(seconds / FrameLength - 0.001f); frames > 0 && !Application.quitRequested; frames--)
            {
                Engine.Step();
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            Input.axes[axisName] = value;
        }

        public static void Deflect(Joystick stick, float x, float y)
        {
            stick.horizontal = Mathf.Clamp(x, -1f, 1f);
            stick.vertical = Mathf.Clamp(y, -1f, 1f);
        }

        public static void Seed(int seed)
        {
            UnityEngine.Random.generator = new System.Random(seed);
        }

        public static string SaveFolder
        {
            get { return TigerForge.EasyFileSave.folder; }
            set { TigerForge.EasyFileSave.folder = value; }
        }

        public static bool QuitRequested { get { return Application.quitRequested; } }
        public static IReadOnlyList<string> Errors { get { return Engine.errors; } }
        public static IReadOnlyList<string> Messages { get { return Debug.messages; } }

        /// <summary>The sounds played since the last call.</summary>
        public static List<PlayedSound> TakeSounds()
        {
            List<PlayedSound> sounds = new List<PlayedSound>(AudioSource.played);
            AudioSource.played.Clear();
            return sounds;
        }

        /// <summary>The editor's gizmo pass: OnDrawGizmos on every active behaviour; returns the spheres drawn.</summary>
        public static List<(Vector3 center, float radius, Color color)> DrawGizmos()
        {
            Gizmos.spheres.Clear();
            foreach (MonoBehaviour behaviour in Engine.Live<MonoBehaviour>())
            {
                if (behaviour.enabled)
                {
                    Engine.Send(behaviour, "OnDrawGizmos");
                }
            }
            return new List<(Vector3, float, Color)>(Gizmos.spheres);
        }

        public static AudioClip Clip(string name, float length)
        {
            return new AudioClip { name = name, lengthField = length };
        }

        public static Sprite Sprite(string name)
        {
            return new Sprite { name = name };
        }

        public static Mesh Mesh(string name, params string[] shapes)
        {
            return new Mesh { name = name, shapes = shapes };
        }

        /// <summary>Names the level's flights of stairs, each by the ends of its middle line, for the navigation agents.</summary>
        public static void Flights(params (Vector3 lower, Vector3 upper)[] flights)
        {
            UnityEngine.AI.NavMeshAgent.flights = flights;
        }

        public static void Box(BoxCollider box, Vector3 center, Vector3 size)
        {
            box.center = center;
            box.size = size;
            box.Reshaped();
        }

        /// <summary>Calls function(argument) on the animator's behaviours a delay after the trigger is set.</summary>
        public static void OnTrigger(Animator animator, string trigger, float delay, string function, int argument)
        {
            animator.events.Add(new UnityEngine.AnimationEvent { trigger = Animator.StringToHash(trigger), delay = delay, function = function, argument = argument });
        }

        /// <summary>Calls function(argument) on the animator's behaviours every so often while the condition holds.</summary>
        public static void While(Animator animator, Func<Animator, bool> when, float every, string function, int argument)
        {
            animator.events.Add(new UnityEngine.AnimationEvent { when = when, every = every, function = function, argument = argument });
        }
    }
}
