// Stand-in for the game engine's scripting API (UnityEngine): the frame loop that the engine runs
// (OnEnable, Start, Update, Invoke, coroutines, deferred Destroy, level loads), and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class Invocation
        {
            public readonly MonoBehaviour owner;
            public readonly string method;
            public readonly float due;

            public Invocation(MonoBehaviour owner, string method, float due)
            {
                this.owner = owner;
                this.method = method;
                this.due = due;
            }
        }

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float until;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static int building, frameCount, pendingLevel = -1;
        static AsyncOperation pendingAsync;

        /// <summary>The builders of the levels, by level number.</summary>
        public static readonly List<Action> Levels = new List<Action>();
        /// <summary>Exceptions thrown by the scripts; the loop prints them and goes on, as the engine does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool QuitRequested;

        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToList(); } }

        public static void KeyUp(KeyCode key) { keysUp.Add(key); }

        /// <summary>Runs a builder with OnEnable held back until every object and field is set.</summary>
        public static void Build(Action build)
        {
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            foreach (GameObject o in objects.ToList())
            {
                Refresh(o);
            }
        }

        public static void LoadLevel(int level) { pendingLevel = level; }

        internal static AsyncOperation LoadLevelAsync(int level)
        {
            pendingAsync = new AsyncOperation();
            pendingLevel = level;
            return pendingAsync;
        }

        /// <summary>Destroys every object and drops what was scheduled, as a fresh start of the program.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList())
            {
                DestroyNow(o);
            }
            routines.Clear();
            invokes.Clear();
            doomed.Clear();
            keysUp.Clear();
            Errors.Clear();
            pendingLevel = -1;
            pendingAsync = null;
            QuitRequested = false;
        }

        /// <summary>
        /// No script gets Awake from this loop, unlike Unity, which sends it to each behaviour
        /// before OnEnable and Start; here a behaviour's first message is OnEnable.
        /// </summary>
        public static void Frame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            frameCount++;

            List<MonoBehaviour> live = objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started && Running(b)))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine)
                {
                    StartCoroutine(b, routine);
                }
            }
            foreach (MonoBehaviour b in live.Where(b => b.started && Running(b)))
            {
                Call(b, "Update");
            }
            keysUp.Clear();

            foreach (Invocation i in invokes.Where(i => i.due <= now).ToList())
            {
                invokes.Remove(i);
                if (!i.owner.destroyed)
                {
                    Call(i.owner, i.method);
                }
            }

            foreach (Routine r in routines.ToList())
            {
                if (r.owner.destroyed)
                {
                    routines.Remove(r);
                }
                else if (r.frame < frameCount && Ready(r.body.Current, r.until))
                {
                    Step(r);
                }
            }

            foreach (Object o in doomed.ToList())
            {
                DestroyNow(o);
            }
            doomed.Clear();

            // A background load shows its progress over a few frames before the level is built.
            if (pendingAsync != null && pendingAsync.progress < 0.9f)
            {
                // Progress here climbs by a fixed 0.3 a frame whatever the work, unlike Unity,
                // where it follows the real load; the level is built only once it has reached 0.9.
                pendingAsync.progress += 0.3f;
            }
            else if (pendingLevel >= 0)
            {
                LoadNow();
            }
        }

        static void LoadNow()
        {
            int level = pendingLevel;
            pendingLevel = -1;
            foreach (GameObject o in objects.Where(o => o.transform.parent == null && !o.keepOnLoad).ToList())
            {
                DestroyNow(o);
            }
            Build(Levels[level]);
            if (pendingAsync != null)
            {
                pendingAsync.progress = 1;
                pendingAsync.isDone = true;
                pendingAsync = null;
            }
            foreach (MonoBehaviour b in objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(Running).ToList())
            {
                Call(b, "OnLevelWasLoaded", level);
            }
        }

        static bool Running(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static bool Ready(object wait, float until)
        {
            if (wait is WWW www)
            {
                return www.isDone;
            }
            if (wait is AsyncOperation operation)
            {
                return operation.isDone;
            }
            // WaitForFixedUpdate, null and any other yield fall through to here with until 0, so
            // they resume on the next frame; there is no fixed step, unlike Unity, which resumes
            // WaitForFixedUpdate after the next FixedUpdate.
            return Time.time >= until;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            r.frame = frameCount;
            try
            {
                if (!r.body.MoveNext())
                {
                    routines.Remove(r);
                }
                else if (r.body.Current is WaitForSeconds wait)
                {
                    r.until = Time.time + wait.seconds;
                }
                else
                {
                    r.until = 0;
                }
            }
            catch (Exception e)
            {
                routines.Remove(r);
                Report(e);
            }
        }

        /// <summary>Sends OnEnable or OnDisable to the behaviours under go whose running state changed.</summary>
        internal static void Refresh(GameObject go)
        {
            if (building > 0 || go == null)
            {
                return;
            }
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                bool on = Running(b);
                if (on != b.enableSent)
                {
                    b.enableSent = on;
                    Call(b, on ? "OnEnable" : "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null)
            {
                doomed.Add(obj);
            }
        }

        /// <summary>
        /// No OnDisable or OnDestroy is sent to the behaviours removed here, unlike Unity, which
        /// sends both when an object is destroyed.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
                objects.Remove(go);
                go.destroyed = true;
                go.transform.parent = null;
            }
            else if (obj is Component c)
            {
                c.owner.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>Calls a method by name, public or not, with at most one argument; what it throws is reported.</summary>
        internal static object Call(object target, string name, object arg = null)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                }
                methods[(type, name)] = method;
            }
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        /// <summary>
        /// Copies an object with its children and components; fields that point inside the original
        /// point inside the copy, public and [SerializeField] fields being copied as the engine does.
        /// </summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject root = (original as Component)?.gameObject ?? original as GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            building++;
            GameObject copy = CopyTree(root, null, map);
            copy.name = root.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        {
                            object value = f.GetValue(pair.Key);
                            // Values are set as they are, so a public list or array field in the
                            // copy refers to the same instance as in the original, unlike Unity,
                            // whose clone gets its own copy.
                            f.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object inside) ? inside : value);
                        }
                    }
                }
            }
            building--;
            Refresh(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject go, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(go.name) { tag = go.tag, active = go.active };
            map[go] = copy;
            map[go.transform] = copy.transform;
            foreach (Component c in go.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(n);
                map[c] = n;
            }
            copy.transform.parent = parent;
            foreach (Transform child in go.transform.children.ToList())
            {
                CopyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }
    }
}
