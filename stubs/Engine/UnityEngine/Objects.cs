// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using EngineHost;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    /// <summary>Root of engine objects. A destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);

        /// <summary>Live components (or GameObjects) of the scene on active objects, as an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type) => Engine.FindObjectsOfType(type);

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Engine.Clone(go, out _);
            if (original is Component c)
            {
                Engine.Clone(c.gameObject, out Dictionary<object, object> map);
                return (T)map[c];
            }
            throw new NotSupportedException("Instantiate copies GameObjects and components only");
        }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    /// <summary>A scene object: name, tag, active flag, transform and components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool inScene;  // part of the loaded scene (objects outside it act as prefabs)
        internal bool dying;    // being destroyed at the end of this frame
        readonly Transform transformRef;

        public string tag { get; set; } = "Untagged";
        public Transform transform => transformRef;

        public GameObject(string name)
        {
            this.name = name;
            transformRef = new Transform();
            transformRef.go = this;
            components.Add(transformRef);
            Engine.Register(this);
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfFlag || dying || destroyed) return false;
                Transform p = transformRef.parentRef;
                return p is null || p.go.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transformRef;
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.Attach(this, c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>The first component of the type (subclasses match); a missing stand-in type is added blank.</summary>
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return Engine.CanAddBlank(type) ? AddComponent(type) : null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Self and active children, depth first; a missing stand-in type is added blank on this object.</summary>
        public T GetComponentInChildren<T>()
        {
            Component found = FindInChildren(this, typeof(T));
            if (found is null && Engine.CanAddBlank(typeof(T))) found = AddComponent(typeof(T));
            return (T)(object)found;
        }

        static Component FindInChildren(GameObject go, Type type)
        {
            if (!go.activeInHierarchy) return null;
            foreach (Component c in go.components)
                if (type.IsInstanceOfType(c)) return c;
            foreach (Transform child in go.transformRef.children)
            {
                Component c = FindInChildren(child.go, type);
                if (!(c is null)) return c;
            }
            return null;
        }

        /// <summary>Components of the type on this object and its children, active objects only.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            CollectInChildren(this, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, List<T> list)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T t) list.Add(t);
            foreach (Transform child in go.transformRef.children)
                CollectInChildren(child.go, list);
        }

        public void SendMessage(string methodName, SendMessageOptions options) => Engine.Send(this, methodName, null, false, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Engine.Send(this, methodName, value, true, options);

        /// <summary>An active scene object whose hierarchy path ends with the given path; a missing path is created.</summary>
        public static GameObject Find(string name) => Engine.FindActive(name);
    }

    /// <summary>Base of everything attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    /// <summary>Parent, children and local placement. Positions add up along parents (no rotation or scale).</summary>
    public class Transform : Component
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles = Vector3.zero;

        public Transform parent
        {
            get => parentRef;
            set => Engine.SetParent(this, value);
        }

        public Vector3 position
        {
            get => parentRef is null ? localPosition : parentRef.position + localPosition;
            set => localPosition = parentRef is null ? value : value - parentRef.position;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void Rotate(Vector3 eulerAngles) => localEulerAngles += eulerAngles;

        /// <summary>Relative path over direct children ("a/b/c"), inactive included; missing parts are created.</summary>
        public Transform FindChild(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.go.name == part) { next = c; break; }
                if (next is null)
                {
                    var created = new GameObject(part);
                    created.transform.parent = t;
                    next = created.transform;
                }
                t = next;
            }
            return t;
        }
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool running;  // OnEnable was called and OnDisable not yet
        internal bool dying;    // Destroy(component) is taking effect

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.SyncEnabled(this);
            }
        }
    }

    /// <summary>Base of scripts: messages by name, Invoke and coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal ScriptMessages messages;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke() => Engine.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }
}
