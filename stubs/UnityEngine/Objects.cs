// Stand-in for the Unity engine (UnityEngine), which can't be had here: objects, GameObjects and
// components, with Unity's null semantics for destroyed objects. Differences from Unity: Destroy
// acts at once (like DestroyImmediate), there are no scenes, and no messages (Awake, Start,
// Update, OnEnable...) are ever sent to components.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public class Object : Il2CppObjectBase
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        public int GetInstanceID() => (int)Pointer;

        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return; // null or already destroyed
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform: break; // Unity refuses to destroy a Transform on its own
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj.destroyed = true; break;
            }
        }

        /// <summary>Copies a GameObject with all its children and components (the root's name gets "(Clone)").</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is not GameObject go || go == null)
                throw new NotSupportedException("This stand-in only instantiates live GameObjects.");
            var copy = go.CloneTree(null);
            copy.name = go.name + "(Clone)";
            return (T)(Object)copy;
        }

        /// <summary>No scene is ever unloaded here, so everything is kept.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>A field-by-field copy that is a new object with its own pointer.</summary>
        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.RenewPointer();
            copy.destroyed = false;
            return copy;
        }

        // Unity's null: a destroyed object equals null, and tests false.
        private static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) =>
            IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => GetInstanceID();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy =>
            activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Works for any component type with a parameterless constructor.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T found) return found;
            return default;
        }

        /// <summary>This object's component, or the nearest parent's.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
                foreach (var c in t.gameObject.components)
                    if (c is T found) return found;
            return default;
        }

        /// <summary>Depth first, this object's own components first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (c is T t) found.Add(t);
            for (int i = 0; i < go.transform.childCount; i++)
                Collect(go.transform.GetChild(i).gameObject, includeInactive, found);
        }

        /// <summary>A unit primitive with a mesh, a renderer and Unity's collider for it.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            bool tall = type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule;
            var size = tall ? new Vector3(1f, 2f, 1f) : Vector3.one;
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (tall) go.AddComponent<CapsuleCollider>();
            return go;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            c.OnAttach();
        }

        internal void RemoveComponent(Component c)
        {
            c.OnDetach();
            c.destroyed = true;
            components.Remove(c);
        }

        /// <summary>Destroys the children first, then this object's components, then itself.</summary>
        internal void DestroyTree()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
                transform.GetChild(i).gameObject.DestroyTree();
            transform.SetParent(null, false);
            foreach (var c in components.ToArray()) RemoveComponent(c);
            destroyed = true;
        }

        /// <summary>Copies this object, its components and its children, under the given parent.</summary>
        internal GameObject CloneTree(Transform parent)
        {
            var copy = new GameObject(name) { layer = layer, tag = tag, activeSelf = activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var cc = (Component)c.ShallowCopy();
                cc.OnCloned();
                copy.Attach(cc);
            }
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.CloneTree(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Called once the component is on a GameObject (added, or copied by Instantiate).</summary>
        internal virtual void OnAttach() { }
        /// <summary>Called when the component or its GameObject is destroyed.</summary>
        internal virtual void OnDetach() { }
        /// <summary>Called on a fresh field-by-field copy, to un-share what must not be shared.</summary>
        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
