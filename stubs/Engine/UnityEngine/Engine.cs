// Stand-in for the Unity player loop: the scene, lifecycle messages, Invoke, coroutines, deferred Destroy, time, and the host's controls (EngineHost.Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EngineHost
{
    /// <summary>The per-frame messages a script type defines (null when it has none).</summary>
    internal sealed class ScriptMessages
    {
        public MethodInfo start, update, lateUpdate;
    }

    /// <summary>What the host (the example or a test) drives; all printing goes through Print.</summary>
    public static class Engine
    {
        /// <summary>
        /// Each frame advances the clocks by this fixed step, so game time here depends only on how
        /// many times Frame is called; in Unity, deltaTime follows the real time each frame takes.
        /// </summary>
        public static float FrameStep = 1f / 30f;               // game time per frame (before timeScale)
        public static TextWriter Out = Console.Out;
        public static bool EchoLabels;                          // UILabel prints "<object name>: <text>" on change
        public static string DataPath = Path.Combine(Path.GetTempPath(), "EngineHost");
        public static bool QuitRequested;
        public static int? Seed;                                // seed for UnityEngine.Random (null: unseeded)

        const double Eps = 1e-6;
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Timer> invokes = new List<Timer>();
        static readonly List<Timer> destroys = new List<Timer>();
        static readonly List<(double due, Action answer)> answers = new List<(double, Action)>();
        static readonly Dictionary<Type, ScriptMessages> lifecycle = new Dictionary<Type, ScriptMessages>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static HashSet<KeyCode> keysPending = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
        static bool loaded;
        static int building;    // > 0 while Instantiate builds a copy: no messages yet
        static long timerSeq;

        internal static double scaledTime, unscaledTime;
        internal static float frameDelta, frameUnscaledDelta;
        internal static int frameCount;

        sealed class Timer
        {
            public MonoBehaviour target;
            public Object obj;
            public string name;
            public MethodInfo method;
            public double due;
            public long seq;
            public bool canceled;
        }

        // ------------------------------------------------------------------ host controls

        public static void Print(string line)
        {
            if (Out == null) return;
            Out.WriteLine(line);
            Out.Flush();
        }

        /// <summary>Opens the "scene": blank placeholders for empty serialized fields, then Awake/OnEnable of every
        /// active object. With no roots given, every root object not yet in the scene is loaded. Objects outside
        /// the loaded hierarchies act as prefabs: no messages, not found by Find.</summary>
        public static void Load(params GameObject[] roots)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (roots == null || roots.Length == 0)
                roots = objects.Where(o => o.transform.parentRef is null && !o.inScene).ToArray();
            foreach (GameObject root in roots)
                foreach (GameObject go in Subtree(root))
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb) FillPlaceholders(mb);
            foreach (GameObject root in roots) MarkScene(root);
            loaded = true;
            foreach (GameObject root in roots) Refresh(root);
        }

        /// <summary>One frame: pending Starts, Update, Invoke timers, coroutines, LateUpdate, end-of-frame Destroy.</summary>
        public static void Frame()
        {
            frameCount++;
            frameUnscaledDelta = FrameStep;
            frameDelta = FrameStep * Time.timeScale;
            unscaledTime += FrameStep;
            scaledTime += frameDelta;
            keysThisFrame = keysPending;
            keysPending = new HashSet<KeyCode>();

            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.started && mb.running && !mb.destroyed)
                {
                    mb.started = true;
                    MethodInfo start = mb.messages.start;
                    if (start != null && Call(mb, start, null) is IEnumerator routine) StartCoroutine(mb, routine);
                }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.messages.update != null && mb.started && mb.running && !mb.destroyed) Call(mb, mb.messages.update, null);
            RunInvokes();
            RunAnswers();
            RunCoroutines();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.messages.lateUpdate != null && mb.started && mb.running && !mb.destroyed) Call(mb, mb.messages.lateUpdate, null);
            RunDestroys();
            keysThisFrame.Clear();
        }

        /// <summary>Runs frames until that much unscaled game time has passed.</summary>
        public static void Wait(float seconds)
        {
            // An app in the background that may not run there gets no frames; only the clock goes on.
            if (paused && !Application.runInBackground)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
                return;
            }
            int frames = (int)Math.Ceiling(seconds / (double)FrameStep - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void PressKey(KeyCode key) => keysPending.Add(key);

        static bool paused;

        public static void Pause(bool paused)
        {
            Engine.paused = paused;
            Broadcast("OnApplicationPause", new object[] { paused });
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            QuitRequested = true;
        }

        /// <summary>Every live scene object, active or not, in hierarchy order.</summary>
        public static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in objects.ToArray())
                if (go.inScene && go.transform.parentRef is null) list.AddRange(Subtree(go));
            return list;
        }

        /// <summary>"A/B/C" from a root named A, inactive objects included; else the first object whose path
        /// ends with it; null if none.</summary>
        public static GameObject FindPath(string path)
        {
            string[] parts = SplitPath(path);
            foreach (GameObject go in objects)
                if (go.inScene && go.transform.parentRef is null && go.name == parts[0])
                {
                    Transform t = Walk(go.transform, parts, 1);
                    if (t is not null) return t.go;
                }
            foreach (GameObject go in objects)
                if (go.inScene && PathEndsWith(go, parts, false)) return go;
            return null;
        }

        /// <summary>A tap, as a finger makes it: pressed, let go, then the click.</summary>
        public static void Click(GameObject go)
        {
            if (go is null) return;
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>True for a type defined in the stand-ins' assembly (engine, NGUI, plug-ins).</summary>
        public static bool IsStandInType(Type t) => t != null && t.Assembly == typeof(Engine).Assembly;

        // ------------------------------------------------------------------ scene and lifecycle

        internal static void Register(GameObject go)
        {
            go.inScene = loaded && building == 0;
            objects.Add(go);
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Type type = mb.GetType();
                if (!lifecycle.TryGetValue(type, out mb.messages))
                    lifecycle[type] = mb.messages = new ScriptMessages
                    {
                        start = FindMethod(type, "Start", 0),
                        update = FindMethod(type, "Update", 0),
                        lateUpdate = FindMethod(type, "LateUpdate", 0),
                    };
                behaviours.Add(mb);
                if (go.inScene && loaded && building == 0) Wake(mb);
            }
        }

        /// <summary>A stand-in component type that GetComponent may add blank when missing.</summary>
        internal static bool CanAddBlank(Type t) =>
            IsStandInType(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
            && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.awoken = true;
                CallMessage(mb, "Awake");
            }
            SyncEnabled(mb);
        }

        /// <summary>Brings a hierarchy in line with its active flags: Awake on first activation, OnEnable/OnDisable
        /// on switches, coroutines stopped on inactive objects.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed || !go.inScene || !loaded || building > 0) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && ReferenceEquals(mb.go, go)) Wake(mb);
            if (!go.activeInHierarchy)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.go);
        }

        internal static void SyncEnabled(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.go is null) return;
            bool want = !mb.destroyed && !mb.dying && mb.awoken && mb.enabledFlag && mb.go.inScene && mb.go.activeInHierarchy;
            if (want == mb.running) return;
            mb.running = want;
            CallMessage(mb, want ? "OnEnable" : "OnDisable");
        }

        internal static void SetParent(Transform t, Transform parent)
        {
            if (ReferenceEquals(t.parentRef, parent)) return;
            for (Transform a = parent; a is not null; a = a.parentRef)
                if (ReferenceEquals(a, t)) { UnityEngine.Debug.LogError("Cannot make " + t.name + " a child of itself."); return; }
            t.parentRef?.children.RemoveAll(x => ReferenceEquals(x, t));
            t.parentRef = parent;
            if (parent is not null)
            {
                parent.children.Add(t);
                if (parent.go.inScene != t.go.inScene && building == 0) MarkScene(t.go, parent.go.inScene);
            }
            Refresh(t.go);
        }

        static void MarkScene(GameObject go, bool inScene = true)
        {
            foreach (GameObject g in Subtree(go)) g.inScene = inScene;
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Add(GameObject g)
            {
                list.Add(g);
                foreach (Transform c in g.transform.children) Add(c.go);
            }
            Add(root);
            return list;
        }

        static void Broadcast(string message, object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.awoken || !mb.go.activeInHierarchy) continue;
                MethodInfo m = FindMethod(mb.GetType(), message, args == null ? 0 : args.Length);
                if (m != null) Call(mb, m, args);
            }
        }

        // ------------------------------------------------------------------ placeholders (Load only)

        static void FillPlaceholders(MonoBehaviour mb)
        {
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AllInstance))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (!serialized || f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(HideInInspector), true)) continue;
                    if (f.GetValue(mb) is not null) continue;
                    // An empty serialized reference gets a new blank child object, component or
                    // asset named after the field in this stub, unlike Unity, where an unassigned
                    // reference stays null.
                    object blank = Placeholder(f.FieldType, f.Name, mb.go);
                    if (blank != null) f.SetValue(mb, blank);
                }
        }

        static object Placeholder(Type type, string name, GameObject owner)
        {
            if (type == typeof(GameObject) || CanAddBlank(type))
            {
                var go = new GameObject(name);
                go.transform.parent = owner.transform;
                return type == typeof(GameObject) ? go : (object)go.AddComponent(type);
            }
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1, 1) { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(Font)) return new Font { name = name };
            if (type == typeof(Material)) return new Material { name = name };
            return null;
        }

        // ------------------------------------------------------------------ Instantiate

        /// <summary>Deep copy: children, components and their fields; references into the copied hierarchy
        /// (also inside arrays and lists, which are new) point at the copy.</summary>
        internal static GameObject Clone(GameObject original, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root;
            building++;
            try
            {
                root = CloneTree(original, null, map, pairs);
                root.name = original.name + "(Clone)";
                foreach ((Component src, Component dst) in pairs) CopyFields(src, dst, map);
            }
            finally
            {
                building--;
            }
            if (loaded && building == 0)
            {
                MarkScene(root);
                Refresh(root);
            }
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag };
            go.activeSelfFlag = src.activeSelfFlag;
            Transform t = go.transform, s = src.transform;
            map[src] = go;
            map[s] = t;
            t.localPosition = s.localPosition;
            t.localScale = s.localScale;
            t.localEulerAngles = s.localEulerAngles;
            if (parent is not null)
            {
                t.parentRef = parent;
                parent.children.Add(t);
            }
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                Attach(go, copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in s.children) CloneTree(child.go, t, map, pairs);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            // This stub copies every non-constant instance field, private and non-serialized ones
            // included. Unity's Instantiate copies only serialized fields, so in Unity the others
            // keep the values their initializers give the new instance.
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AllInstance))
                    if (!f.IsLiteral) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Array array && array.Rank == 1)
            {
                var copy = (Array)array.Clone();
                if (!array.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                    {
                        object e = copy.GetValue(i);
                        if (e != null && map.TryGetValue(e, out object m)) copy.SetValue(m, i);
                    }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)value)
                    list.Add(e != null && map.TryGetValue(e, out object m) ? m : e);
                return list;
            }
            // Any other reference, such as an instance of a serializable class, is returned as is,
            // so the original and the copy share one object; Unity's Instantiate gives the copy
            // its own instance of a serializable class field.
            return value;
        }

        // ------------------------------------------------------------------ finding

        internal static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in objects)
            {
                if (!go.inScene || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        /// <summary>GameObject.Find: an active scene object whose path ends with the given one ("/a/b" from a root).
        /// When missing, the longest leading part that exists gets the rest created under it (or a new root).</summary>
        internal static GameObject FindActive(string path)
        {
            bool rooted = path.StartsWith("/");
            string[] parts = SplitPath(path);
            GameObject hit = FirstActive(parts, rooted);
            if (hit is not null) return hit;
            // When nothing matches, this stub creates the missing objects, either under the
            // longest leading part that exists or under a new root, and returns the last one it
            // made. Unity's GameObject.Find returns null instead.
            for (int k = parts.Length - 1; k >= 1; k--)
            {
                GameObject head = FirstActive(parts.Take(k).ToArray(), rooted);
                if (head is not null) return head.transform.FindChild(string.Join("/", parts.Skip(k))).gameObject;
            }
            var root = new GameObject(parts[0]);
            return parts.Length == 1 ? root : root.transform.FindChild(string.Join("/", parts.Skip(1))).gameObject;
        }

        static GameObject FirstActive(string[] parts, bool rooted)
        {
            foreach (GameObject go in objects)
                if (go.inScene && go.activeInHierarchy && PathEndsWith(go, parts, rooted)) return go;
            return null;
        }

        static string[] SplitPath(string path) => path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        static bool PathEndsWith(GameObject go, string[] parts, bool rooted)
        {
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t is null || t.go.name != parts[i]) return false;
                t = t.parentRef;
            }
            return !rooted || t is null;
        }

        static Transform Walk(Transform t, string[] parts, int index)
        {
            if (index == parts.Length) return t;
            foreach (Transform c in t.children)
                if (c.go.name == parts[index])
                {
                    Transform hit = Walk(c, parts, index + 1);
                    if (hit is not null) return hit;
                }
            return null;
        }

        // ------------------------------------------------------------------ messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(AllInstance))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount) { found = m; break; }
            methodCache[key] = found;
            return found;
        }

        static object CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            return m == null ? null : Call(mb, m, null);
        }

        /// <summary>Calls a script method; an exception is printed as Unity's console would and the engine goes on.</summary>
        static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    object[] args = null;
                    MethodInfo m = hasArg ? FindMethod(mb.GetType(), name, 1) : null;
                    if (m != null && Accepts(m.GetParameters()[0].ParameterType, arg)) args = new[] { arg };
                    else m = FindMethod(mb.GetType(), name, 0);
                    if (m == null) continue;
                    received = true;
                    Call(mb, m, args);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                UnityEngine.Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static bool Accepts(Type parameter, object arg) =>
            arg == null ? !parameter.IsValueType || Nullable.GetUnderlyingType(parameter) != null : parameter.IsInstanceOfType(arg);

        static void Report(Exception e) =>
            Print("Exception: " + e.GetType().Name + ": " + e.Message + " at " + Where(e));

        /// <summary>"Class.Method" of the innermost frame in script code (else in the stand-ins).</summary>
        static string Where(Exception e)
        {
            string standIn = null;
            foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(e, false).GetFrames())
            {
                MethodBase m = frame.GetMethod();
                Type t = m?.DeclaringType;
                if (t == null) continue;
                string assembly = t.Assembly.GetName().Name;
                if (assembly.StartsWith("System") || assembly.StartsWith("Microsoft") || assembly == "netstandard") continue;
                if (!IsStandInType(t)) return Describe(m);
                standIn ??= Describe(m);
            }
            return standIn ?? "?";
        }

        static string Describe(MethodBase m)
        {
            Type t = m.DeclaringType;
            string name = m.Name;
            while (t.DeclaringType != null && t.Name.StartsWith("<"))
            {
                int close = t.Name.IndexOf('>');
                if (close > 1 && name == "MoveNext") name = t.Name.Substring(1, close - 1);
                t = t.DeclaringType;
            }
            if (name.StartsWith("<") && name.IndexOf('>') > 1) name = name.Substring(1, name.IndexOf('>') - 1);
            return t.Name + "." + name;
        }

        // ------------------------------------------------------------------ Invoke

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null)
            {
                UnityEngine.Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invokes.Add(new Timer { target = mb, name = name, method = m, due = scaledTime + delay, seq = timerSeq++ });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string name)
        {
            foreach (Timer t in invokes)
                if (ReferenceEquals(t.target, mb) && (name == null || t.name == name)) t.canceled = true;
            invokes.RemoveAll(t => t.canceled);
        }

        static void RunInvokes()
        {
            List<Timer> due = invokes.Where(t => scaledTime >= t.due - Eps).OrderBy(t => t.due).ThenBy(t => t.seq).ToList();
            if (due.Count == 0) return;
            var fired = new HashSet<Timer>(due);
            invokes.RemoveAll(fired.Contains);
            foreach (Timer t in due)
                if (!t.canceled && !t.target.destroyed) Call(t.target, t.method, null);
        }

        /// <summary>A plug-in's answer, given on the first frame once that much unscaled game time has passed, as a dialog's would.</summary>
        internal static void Later(float delay, Action answer) => answers.Add((unscaledTime + delay, answer));

        static void RunAnswers()
        {
            var due = answers.Where(a => unscaledTime >= a.due - Eps).ToList();
            answers.RemoveAll(due.Contains);
            foreach (var a in due) Call(a.answer.Target, a.answer.Method, null);
        }

        // ------------------------------------------------------------------ coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
            {
                UnityEngine.Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!mb.go.activeInHierarchy)
            {
                UnityEngine.Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(mb, routine);
            mb.coroutines.Add(c);
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.coroutines) c.done = true;
            mb.coroutines.Clear();
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                c.waitFrame = frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        c.wait = Coroutine.Wait.Seconds;
                        c.waitUntil = scaledTime + w.seconds;
                        return;
                    case Coroutine other when !other.done:
                        c.wait = Coroutine.Wait.Routine;
                        c.waitFor = other;
                        return;
                    default:   // null, WWW (already answered), anything else: the next frame
                        c.wait = Coroutine.Wait.Frame;
                        return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.coroutines.RemoveAll(x => ReferenceEquals(x, c));
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case Coroutine.Wait.Seconds: return frameCount > c.waitFrame && scaledTime >= c.waitUntil - Eps;
                case Coroutine.Wait.Routine: return c.waitFor.done;
                default: return frameCount > c.waitFrame;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in routines.ToArray())
                if (!c.done && Ready(c)) Step(c);
            routines.RemoveAll(c => c.done);
        }

        // ------------------------------------------------------------------ Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null) return;
            destroys.Add(new Timer { obj = obj, due = delay > 0f ? scaledTime + delay : double.NegativeInfinity, seq = timerSeq++ });
        }

        static void RunDestroys()
        {
            List<Timer> due = destroys.Where(t => scaledTime >= t.due - Eps).ToList();
            if (due.Count == 0) return;
            var done = new HashSet<Timer>(due);
            destroys.RemoveAll(done.Contains);
            foreach (Timer t in due) DestroyNow(t.obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyObject(go);
                    break;
                case Transform _:
                    UnityEngine.Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyObject(GameObject go)
        {
            List<GameObject> all = Subtree(go);
            foreach (GameObject g in all) g.dying = true;
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb) { SyncEnabled(mb); StopCoroutines(mb); }
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) CallMessage(mb, "OnDestroy");
            go.transform.parentRef?.children.RemoveAll(x => ReferenceEquals(x, go.transform));
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) CancelInvokes(mb, null);
                }
            }
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.dying = true;
                SyncEnabled(mb);
                StopCoroutines(mb);
                if (mb.awoken) CallMessage(mb, "OnDestroy");
                CancelInvokes(mb, null);
            }
            c.go.components.RemoveAll(x => ReferenceEquals(x, c));
            c.destroyed = true;
            behaviours.RemoveAll(b => b.destroyed);
        }
    }
}
