// Stand-in for the game engine's player loop: the object registry, scene loading, the serializer's
// defaults, Instantiate's deep copy, messages (Awake, OnEnable, Start, Update, LateUpdate) and
// coroutines, stepped one fixed frame at a time by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal const float FrameLength = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        internal static readonly List<string> errors = new List<string>();
        private static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly object Skip = new object();

        internal static int frame;
        internal static double time;
        internal static int transformStamp, structureVersion;
        private static int liveVersion = -1;
        private static List<GameObject> live = new List<GameObject>();
        private static readonly Dictionary<Type, (int, object)> liveByType = new Dictionary<Type, (int, object)>();
        internal static int activeScene = -1;
        internal static bool building;
        private static int? pendingScene;
        private static AsyncOperation pendingOperation;

        internal static void Register(GameObject gameObject)
        {
            objects.Add(gameObject);
            structureVersion++;
        }

        /// <summary>
        /// Active objects of the loaded scene and the kept roots; assets are left out. The list is
        /// made again whenever objects are added, moved, switched on or off, or destroyed.
        /// </summary>
        internal static List<GameObject> LiveObjects()
        {
            if (liveVersion != structureVersion)
            {
                List<GameObject> found = new List<GameObject>();
                foreach (GameObject gameObject in objects)
                {
                    if (!gameObject.destroyed && gameObject.activeInHierarchy && !gameObject.IsAsset)
                    {
                        found.Add(gameObject);
                    }
                }
                live = found;
                liveVersion = structureVersion;
            }
            return live;
        }

        /// <summary>The components of a type on the live objects, kept until objects change.</summary>
        internal static List<T> Live<T>() where T : Component
        {
            if (liveByType.TryGetValue(typeof(T), out (int version, object list) cached) && cached.version == structureVersion)
            {
                return (List<T>)cached.list;
            }
            List<T> found = new List<T>();
            foreach (GameObject gameObject in LiveObjects())
            {
                foreach (Component component in gameObject.components)
                {
                    if (component is T match)
                    {
                        found.Add(match);
                    }
                }
            }
            liveByType[typeof(T)] = (structureVersion, found);
            return found;
        }

        #region Messages
        internal static void Added(Component component)
        {
            GameObject gameObject = component.gameObjectField;
            if (!building && gameObject.activeInHierarchy && !gameObject.IsAsset)
            {
                Awaken(component);
            }
        }

        private static void Awaken(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component is Behaviour behaviour && behaviour.enabled && Object.Alive(component))
            {
                Send(component, "OnEnable");
            }
        }

        /// <summary>
        /// Awake (once) and OnEnable for every component of an object that has just become active,
        /// and of its active descendants.
        /// </summary>
        internal static void Activate(GameObject gameObject)
        {
            if (building || !gameObject.activeInHierarchy || gameObject.IsAsset)
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                if (gameObject.activeInHierarchy && Object.Alive(component))
                {
                    Awaken(component);
                }
            }
            foreach (Transform child in gameObject.transformField.children.ToArray())
            {
                if (child.gameObjectField.activeSelfField)
                {
                    Activate(child.gameObjectField);
                }
            }
        }

        internal static void Deactivated(GameObject gameObject)
        {
            coroutines.RemoveAll(c => !c.owner.gameObjectField.activeInHierarchy);
        }

        internal static bool Send(Component target, string message, params object[] arguments)
        {
            MethodInfo method = Find(target.GetType(), message, arguments.Length);
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException exception)
            {
                errors.Add(exception.InnerException.ToString());
            }
            return true;
        }

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length == parameters)
                    {
                        found = method;
                        break;
                    }
                }
            }
            methods[(type, name)] = found;
            return found;
        }
        #endregion

        #region Coroutines
        private sealed class CoroutineState
        {
            internal MonoBehaviour owner;
            internal IEnumerator routine;
            internal double resumeAt;
            internal int yieldFrame;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObjectField.activeInHierarchy)
            {
                errors.Add("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            CoroutineState state = new CoroutineState { owner = owner, routine = routine };
            if (Advance(state))
            {
                coroutines.Add(state);
            }
            return new Coroutine();
        }

        private static bool Advance(CoroutineState state)
        {
            bool running;
            try
            {
                running = state.routine.MoveNext();
            }
            catch (Exception exception)
            {
                errors.Add(exception.ToString());
                return false;
            }
            if (!running)
            {
                return false;
            }
            state.yieldFrame = frame;
            // Only WaitForSeconds delays the next step; any other yielded value, such as null, a
            // nested Coroutine or an AsyncOperation, resumes on the next frame, unlike Unity,
            // which waits for a nested coroutine or an operation to finish.
            state.resumeAt = state.routine.Current is WaitForSeconds wait ? time + wait.seconds : time;
            return true;
        }

        private static void RunCoroutines()
        {
            foreach (CoroutineState state in coroutines.ToArray())
            {
                if (!coroutines.Contains(state) || state.yieldFrame == frame || time < state.resumeAt)
                {
                    continue;
                }
                if (!Object.Alive(state.owner) || !state.owner.gameObjectField.activeInHierarchy || !Advance(state))
                {
                    coroutines.Remove(state);
                }
            }
        }
        #endregion

        #region Serializer
        /// <summary>
        /// What the serializer gives a new component: null strings, arrays, lists and
        /// [Serializable] class instances in public fields become empty values.
        /// </summary>
        internal static void FillSerialized(object target, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                // Only public fields are filled here, while Unity also gives empty values to
                // private fields marked [SerializeField].
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    Type type = field.FieldType;
                    object value = field.GetValue(target);
                    if (value == null)
                    {
                        if (type == typeof(string))
                        {
                            value = "";
                        }
                        else if (type.IsArray)
                        {
                            value = Array.CreateInstance(type.GetElementType(), 0);
                        }
                        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            value = Activator.CreateInstance(type);
                        }
                        else if (IsSerializableClass(type) && depth < 8)
                        {
                            value = New(type);
                        }
                        field.SetValue(target, value);
                    }
                    if (value != null && IsSerializableClass(type) && depth < 8)
                    {
                        FillSerialized(value, depth + 1);
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }
        #endregion

        #region Instantiate
        /// <summary>
        /// Copies a hierarchy: every component field, with arrays, lists and [Serializable]
        /// instances copied deeply and references inside the hierarchy pointed at their twins.
        /// Returns the map from each original to its copy.
        /// </summary>
        internal static Dictionary<object, object> CloneHierarchy(GameObject source, Transform parent)
        {
            Dictionary<object, object> twins = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject Shell(GameObject original, Transform parentCopy, string name)
            {
                GameObject copy = new GameObject(name);
                copy.activeSelfField = original.activeSelfField;
                copy.tag = original.tag;
                copy.layer = original.layer;
                if (original.transformField is RectTransform)
                {
                    copy.transformField.BecomeRect();
                }
                copy.transformField.SetParent(parentCopy);
                twins[original] = copy;
                twins[original.transformField] = copy.transformField;
                pairs.Add((original.transformField, copy.transformField));
                foreach (Component component in original.components)
                {
                    if (component is Transform)
                    {
                        continue;
                    }
                    Component twin = (Component)Activator.CreateInstance(component.GetType(), true);
                    twin.gameObjectField = copy;
                    copy.components.Add(twin);
                    twins[component] = twin;
                    pairs.Add((component, twin));
                }
                foreach (Transform child in original.transformField.children)
                {
                    Shell(child.gameObjectField, copy.transformField, child.gameObjectField.objectName);
                }
                return copy;
            }
            Shell(source, parent, source.objectName + "(Clone)");
            foreach ((Component original, Component copy) in pairs)
            {
                CopyFields(original, copy, twins);
            }
            structureVersion++;
            return twins;
        }

        private static void CopyFields(object original, object copy, Dictionary<object, object> twins)
        {
            for (Type t = original.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                // Non-public fields are copied too, serialized or not, unlike Unity's Instantiate,
                // which copies only serialized fields; a private int without [SerializeField]
                // keeps the source's value here but its initializer's value in Unity.
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || (t == typeof(Transform) && (field.Name == "parentField" || field.Name == "children" || field.Name == "dirty")))
                    {
                        continue;
                    }
                    object value = CopyValue(field.GetValue(original), twins);
                    if (value != Skip)
                    {
                        field.SetValue(copy, value);
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> twins)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (twins.TryGetValue(value, out object twin))
            {
                return twin;
            }
            if (value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                twins[value] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    object element = CopyValue(array.GetValue(i), twins);
                    arrayCopy.SetValue(element == Skip ? array.GetValue(i) : element, i);
                }
                return arrayCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value, listCopy = (IList)Activator.CreateInstance(type);
                twins[value] = listCopy;
                foreach (object element in list)
                {
                    object elementCopy = CopyValue(element, twins);
                    listCopy.Add(elementCopy == Skip ? element : elementCopy);
                }
                return listCopy;
            }
            if (IsSerializableClass(type))
            {
                object instance = New(type);
                twins[value] = instance;
                CopyFields(value, instance, twins);
                return instance;
            }
            // Not serialized: the copy keeps what its own field initializer gave it.
            return Skip;
        }
        #endregion

        #region Scenes and frames
        internal static AsyncOperation LoadScene(int buildIndex)
        {
            pendingScene = buildIndex;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        private static void LoadPending()
        {
            int buildIndex = pendingScene.Value;
            AsyncOperation operation = pendingOperation;
            pendingScene = null;
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject.destroyed && gameObject.transformField.parentField is null && !gameObject.kept && !gameObject.asset)
                {
                    DestroyNow(gameObject);
                }
            }
            activeScene = buildIndex;
            int first = objects.Count;
            building = true;
            try
            {
                // A build index with no builder throws KeyNotFoundException out of Step after the
                // old scene's roots are already destroyed, where Unity logs an error and keeps the
                // current scene.
                builders[buildIndex]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject gameObject in objects.GetRange(first, objects.Count - first))
            {
                if (!gameObject.destroyed && gameObject.activeInHierarchy && !gameObject.IsAsset)
                {
                    foreach (Component component in gameObject.components.ToArray())
                    {
                        if (!component.awoken && gameObject.activeInHierarchy)
                        {
                            Awaken(component);
                        }
                    }
                }
            }
            operation.done = true;
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            // No OnDisable or OnDestroy message is sent to the destroyed components, unlike Unity,
            // which sends OnDisable to an enabled behaviour and OnDestroy to one that was
            // awakened.
            structureVersion++;
            if (target is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transformField.children.ToArray())
                {
                    DestroyNow(child.gameObjectField);
                }
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                }
                gameObject.transformField.SetParent(null);
                gameObject.destroyed = true;
                objects.Remove(gameObject);
            }
            else if (target is Component component)
            {
                component.destroyed = true;
                component.gameObjectField.components.Remove(component);
            }
            coroutines.RemoveAll(c => c.owner.destroyed);
        }

        private static bool Ready(MonoBehaviour behaviour)
        {
            return Object.Alive(behaviour) && behaviour.enabled && behaviour.awoken && behaviour.gameObjectField.activeInHierarchy;
        }

        internal static void Step()
        {
            if (pendingScene.HasValue)
            {
                LoadPending();
            }
            frame++;
            // Each frame lasts exactly FrameLength times timeScale, however much wall time passes,
            // unlike Unity, whose deltaTime follows the real frame time; at timeScale 0.5 every
            // Step adds 1/120 s to time.
            Time.deltaTimeField = FrameLength * Time.timeScaleField;
            time += Time.deltaTimeField;
            List<MonoBehaviour> behaviours = Live<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Ready(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            Rigidbody.StepAll();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Ready(behaviour) && behaviour.started)
                {
                    Send(behaviour, "Update");
                }
            }
            RunCoroutines();
            AI.NavMeshAgent.StepAll();
            Animator.StepAll();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Ready(behaviour) && behaviour.started)
                {
                    Send(behaviour, "LateUpdate");
                }
            }
            AudioSource.StepAll();
            foreach (Object target in destroyQueue.ToArray())
            {
                DestroyNow(target);
            }
            destroyQueue.Clear();
        }

        internal static void Reset()
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.transformField.parentField is null)
                {
                    DestroyNow(gameObject);
                }
            }
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            builders.Clear();
            errors.Clear();
            pendingScene = null;
            activeScene = -1;
            Time.timeScaleField = 1f;
            Input.axes.Clear();
            AudioSource.played.Clear();
            Debug.messages.Clear();
            Gizmos.spheres.Clear();
            Application.quitRequested = false;
            RenderSettings.fog = false;
        }
        #endregion
    }
}
