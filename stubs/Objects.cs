// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): destroyed objects compare equal to null, components are found by
// type, and messages go through Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        internal bool destroyed;
        internal string objectName = "";

        public string name
        {
            get { return this is Component component ? component.gameObject.objectName : this.objectName; }
            set
            {
                if (this is Component component)
                {
                    component.gameObject.objectName = value;
                }
                else
                {
                    this.objectName = value;
                }
            }
        }

        internal static bool Alive(Object o)
        {
            return o is not null && !o.destroyed;
        }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a), aliveB = Alive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// This stub gives back only the name, while Unity's ToString adds the type name in
        /// parentheses after it.
        /// </summary>
        public override string ToString() { return this.name; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original is Component component ? component.gameObject : (GameObject)(Object)original;
            Dictionary<object, object> twins = Engine.CloneHierarchy(source, parent);
            GameObject copy = (GameObject)twins[source];
            copy.transform.SetPositionAndRotation(position, rotation);
            Engine.Activate(copy);
            return (T)twins[original];
        }

        public static void Destroy(Object o)
        {
            Engine.destroyQueue.Add(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            // This stub marks the root of any object passed, even one that has a parent, while
            // Unity accepts only root objects (or their components) and for any other logs a
            // warning and keeps nothing.
            GameObject gameObject = o is Component component ? component.gameObject : (GameObject)o;
            gameObject.transform.root.gameObject.kept = true;
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            T[] found = FindObjectsByType<T>(FindObjectsSortMode.None);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in Engine.LiveObjects())
            {
                if (gameObject is T asObject)
                {
                    found.Add(asObject);
                }
                foreach (Component component in gameObject.components)
                {
                    if (component is T match)
                    {
                        found.Add(match);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeSelfField = true;
        internal bool asset;
        internal bool kept;

        /// <summary>Host side: the tag and layer the scene file would hold.</summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.objectName = name;
            this.transformField = new Transform();
            this.transformField.gameObjectField = this;
            this.components.Add(this.transformField);
            Engine.Register(this);
        }

        public Transform transform { get { return this.transformField; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return this.activeSelfField; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = this.transformField; t is not null; t = t.parentField)
                {
                    if (!t.gameObjectField.activeSelfField)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsAsset { get { return this.transform.root.gameObject.asset; } }

        public void SetActive(bool value)
        {
            if (this.activeSelfField == value)
            {
                return;
            }
            bool wasActive = this.activeInHierarchy;
            this.activeSelfField = value;
            Engine.structureVersion++;
            if (!value && wasActive)
            {
                Engine.Deactivated(this);
            }
            else if (value && this.activeInHierarchy)
            {
                Engine.Activate(this);
            }
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObjectField = this;
            Engine.FillSerialized(component);
            if (component is UI.Graphic && this.transformField is not RectTransform)
            {
                this.transformField.BecomeRect();
            }
            this.components.Add(component);
            Engine.structureVersion++;
            Engine.Added(component);
            return component;
        }

        /// <summary>Host side: adds a component as the inspector would.</summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            foreach (Component component in this.components)
            {
                if (component is T match && !component.destroyed)
                {
                    return match;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = this.GetComponent<T>();
            return component is not null;
        }

        public T GetComponentInChildren<T>()
        {
            T found = this.GetComponent<T>();
            if (found is not null)
            {
                return found;
            }
            foreach (Transform child in this.transformField.children)
            {
                if (child.gameObjectField.activeSelfField)
                {
                    found = child.gameObjectField.GetComponentInChildren<T>();
                    if (found is not null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// This stub accepts any tag string, and one that is not defined just finds nothing, while
        /// Unity throws a UnityException for an undefined tag, both here and through
        /// FindGameObjectWithTag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject gameObject in Engine.LiveObjects())
            {
                if (gameObject.tag == tag)
                {
                    found.Add(gameObject);
                }
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectField;
        internal bool awoken, started;

        public GameObject gameObject { get { return this.gameObjectField; } }
        public Transform transform { get { return this.gameObjectField.transformField; } }

        public string tag
        {
            get { return this.gameObjectField.tag; }
            // This stub stores any string, while Unity throws when the tag is not defined in the
            // project's tag list.
            set { this.gameObjectField.tag = value; }
        }

        public T GetComponent<T>() { return this.gameObjectField.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return this.gameObjectField.TryGetComponent(out component); }
        public T GetComponentInChildren<T>() { return this.gameObjectField.GetComponentInChildren<T>(); }
        public bool CompareTag(string tag) { return this.gameObjectField.tag == tag; }
    }

    public class Behaviour : Component
    {
        private bool enabledField = true;

        public bool enabled
        {
            get { return this.enabledField; }
            set
            {
                if (this.enabledField == value)
                {
                    return;
                }
                // This stub sends OnDisable nowhere when the behaviour is turned off, while Unity
                // calls OnDisable when an active, enabled behaviour is disabled.
                this.enabledField = value;
                if (value && this.awoken && this.gameObjectField.activeInHierarchy)
                {
                    Engine.Send(this, "OnEnable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPositionField;
        private Quaternion localRotationField = Quaternion.identity;
        private Vector3 localScaleField = Vector3.one;
        private Vector3 eulerHint;
        private Quaternion eulerHintRotation = new Quaternion(2f, 2f, 2f, 2f);
        private bool dirty = true;
        internal int stamp;
        private Vector3 worldPosition, worldScale;
        private Quaternion worldRotation;

        // A changed transform and all below it recompute their world values when next read.
        private void Changed()
        {
            if (this.dirty)
            {
                return;
            }
            this.dirty = true;
            foreach (Transform child in this.children)
            {
                child.Changed();
            }
        }

        internal void Refresh()
        {
            if (!this.dirty)
            {
                return;
            }
            if (this.parentField is null)
            {
                this.worldPosition = this.localPositionField;
                this.worldRotation = this.localRotationField;
                this.worldScale = this.localScaleField;
            }
            else
            {
                this.parentField.Refresh();
                this.worldScale = Vector3.Scale(this.parentField.worldScale, this.localScaleField);
                this.worldRotation = Quaternion.Multiply(this.parentField.worldRotation, this.localRotationField);
                this.worldPosition = this.parentField.worldPosition + Quaternion.Rotate(this.parentField.worldRotation, Vector3.Scale(this.parentField.worldScale, this.localPositionField));
            }
            this.dirty = false;
            this.stamp = ++Engine.transformStamp;
        }

        public Vector3 position
        {
            get
            {
                this.Refresh();
                return this.worldPosition;
            }
            set
            {
                if (this.parentField is null)
                {
                    this.localPositionField = value;
                }
                else
                {
                    this.parentField.Refresh();
                    Vector3 local = Quaternion.Rotate(Quaternion.Inverse(this.parentField.worldRotation), value - this.parentField.worldPosition);
                    Vector3 scale = this.parentField.worldScale;
                    this.localPositionField = new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
                }
                this.Changed();
            }
        }

        public Quaternion rotation
        {
            get
            {
                this.Refresh();
                return this.worldRotation;
            }
            set
            {
                if (this.parentField is null)
                {
                    this.localRotation = value;
                }
                else
                {
                    this.parentField.Refresh();
                    this.localRotation = Quaternion.Multiply(Quaternion.Inverse(this.parentField.worldRotation), value);
                }
            }
        }

        /// <summary>Host side: position and rotation relative to the parent.</summary>
        public Vector3 localPosition
        {
            get { return this.localPositionField; }
            set
            {
                this.localPositionField = value;
                this.Changed();
            }
        }

        public Quaternion localRotation
        {
            get { return this.localRotationField; }
            set
            {
                this.localRotationField = Quaternion.Normalize(value);
                this.Changed();
            }
        }

        public Vector3 localScale
        {
            get { return this.localScaleField; }
            set
            {
                this.localScaleField = value;
                this.Changed();
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                this.Refresh();
                return this.worldScale;
            }
        }

        public Vector3 eulerAngles
        {
            get
            {
                if (this.parentField is null || Quaternion.Same(this.parentField.rotation, Quaternion.identity))
                {
                    return this.localEulerAngles;
                }
                return Quaternion.ToEuler(this.rotation);
            }
            set
            {
                if (this.parentField is null || Quaternion.Same(this.parentField.rotation, Quaternion.identity))
                {
                    this.localEulerAngles = value;
                }
                else
                {
                    this.rotation = Quaternion.Euler(value);
                }
            }
        }

        // The last Euler angles set are given back (in 0..360) while the rotation is unchanged, as
        // the engine keeps them.
        public Vector3 localEulerAngles
        {
            get { return Quaternion.Same(this.eulerHintRotation, this.localRotationField) ? this.eulerHint : Quaternion.ToEuler(this.localRotationField); }
            set
            {
                this.localRotation = Quaternion.Euler(value);
                this.eulerHint = new Vector3(Quaternion.Wrap(value.x), Quaternion.Wrap(value.y), Quaternion.Wrap(value.z));
                this.eulerHintRotation = this.localRotationField;
            }
        }

        public Vector3 forward
        {
            get { return Quaternion.Rotate(this.rotation, Vector3.forward); }
            set { this.rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return Quaternion.Rotate(this.rotation, Vector3.right); } }
        public Vector3 up { get { return Quaternion.Rotate(this.rotation, Vector3.up); } }

        public Transform parent { get { return this.parentField; } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentField is not null)
                {
                    t = t.parentField;
                }
                return t;
            }
        }

        public int childCount { get { return this.children.Count; } }

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            this.position = point + Quaternion.Rotate(turn, this.position - point);
            this.rotation = Quaternion.Multiply(turn, this.rotation);
        }

        /// <summary>Host side: parents this under another transform, keeping its local values.</summary>
        public void SetParent(Transform parent)
        {
            this.parentField?.children.Remove(this);
            this.parentField = parent;
            parent?.children.Add(this);
            this.dirty = false;
            this.Changed();
            Engine.structureVersion++;
        }

        internal void BecomeRect()
        {
            RectTransform rect = new RectTransform();
            rect.gameObjectField = this.gameObjectField;
            rect.localPositionField = this.localPositionField;
            rect.localRotationField = this.localRotationField;
            rect.localScaleField = this.localScaleField;
            rect.parentField = this.parentField;
            if (this.parentField is not null)
            {
                this.parentField.children[this.parentField.children.IndexOf(this)] = rect;
            }
            foreach (Transform child in this.children)
            {
                child.parentField = rect;
                rect.children.Add(child);
            }
            GameObject owner = this.gameObjectField;
            owner.components[owner.components.IndexOf(this)] = rect;
            owner.transformField = rect;
            rect.Changed();
        }

        private static float Divide(float value, float scale)
        {
            return scale == 0f ? 0f : value / scale;
        }
    }

    public class RectTransform : Transform
    {
    }
}
