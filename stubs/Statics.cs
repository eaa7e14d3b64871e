// Stand-in for the game engine's static services (Time, Input, Debug, Cursor, Application,
// RenderSettings, QualitySettings, Gizmos), its yield instructions, inspector attributes and
// scene manager. They hold and return what is set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Time
    {
        internal static float deltaTimeField = Engine.FrameLength;
        internal static float timeScaleField = 1f;

        /// <summary>
        /// Returns the field as set, whatever timeScale is, unlike Unity, where deltaTime is scaled
        /// by Time.timeScale.
        /// </summary>
        public static float deltaTime { get { return deltaTimeField; } }

        public static float timeScale
        {
            get { return timeScaleField; }
            set { timeScaleField = value; }
        }
    }

    public class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            // Gives the same value as GetAxis, unlike Unity, where the raw axis skips smoothing.
            return GetAxis(axisName);
        }
    }

    public class Debug
    {
        internal static readonly List<string> messages = new List<string>();

        public static void Log(object message)
        {
            messages.Add(message?.ToString());
        }
    }

    public enum CursorLockMode { None, Locked }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public class Application
    {
        internal static bool quitRequested;

        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public sealed class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public sealed class QualitySettings
    {
        internal static int level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            // applyExpensiveChanges is ignored here, and only the index is stored.
            level = index;
        }
    }

    public class Gizmos
    {
        internal static readonly List<(Vector3 center, float radius, Color color)> spheres = new List<(Vector3, float, Color)>();

        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
            spheres.Add((center, radius, color));
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public bool isDone { get { return this.done; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return Engine.LoadScene(sceneBuildIndex);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.LoadScene(sceneBuildIndex);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.activeScene };
        }
    }
}
