// Stand-in-only part of the Unity engine stand-in: the frame loop that the engine runs.
// The host and the tests are its only callers. Frame(dt): scene loads due, pending Starts,
// for each fixed step due FixedUpdate then the 2D physics step (Physics2DStep), Update,
// coroutines, LateUpdate, end-of-frame coroutines, pending destroys. An exception thrown by a
// message or a coroutine is caught, printed and kept in LoggedExceptions, as the engine logs and
// goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<Object> s_live = new List<Object>();
        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Object> s_assets = new List<Object>();
        static readonly List<Component> s_pendingStart = new List<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        static float s_fixedAccumulator;

        // Every exception a message or a coroutine threw since the last Reset.
        public static readonly List<Exception> LoggedExceptions = new List<Exception>();

        // Called after every frame, for the stand-ins that follow time (animations, tweens, audio).
        internal static event Action<float> Ticked;

        // Runs one frame of deltaTime seconds (unscaled).
        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.ProcessPending();
            RunPendingStarts();

            s_fixedAccumulator += Time.deltaTime;
            float step = Time.fixedDeltaTime;
            while (step > 0f && s_fixedAccumulator >= step - 1e-6f)
            {
                s_fixedAccumulator -= step;
                Time.BeginFixedStep();
                CallAll("FixedUpdate");
                Physics2DStep.Simulate();
                Time.EndFixedStep();
                RunPendingStarts();
            }

            CallAll("Update");
            RunCoroutines(CoroutinePhase.Update);
            CallAll("LateUpdate");
            Ticked?.Invoke(deltaTime);
            RunCoroutines(CoroutinePhase.EndOfFrame);
            RunPendingDestroys();
        }

        // Runs frames until seconds of unscaled time have passed.
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / deltaTime));
            for (int i = 0; i < frames; i++)
            {
                Frame(deltaTime);
            }
        }

        // A prefab: a hierarchy that gets no messages and is found by no search, to be instantiated.
        // Parent its children first, then add their components.
        public static GameObject NewPrefab(string name)
        {
            GameObject go = new GameObject(name, false);
            go.m_isPrefab = true;
            s_live.Add(go);
            s_live.Add(go.transform);
            return go;
        }

        // Destroys every object and forgets all engine state: a fresh engine (tests).
        public static void Reset()
        {
            foreach (Object o in s_live.ToArray())
            {
                if (o is GameObject go && !go.m_destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_live.Clear();
            s_behaviours.Clear();
            s_assets.Clear();
            s_pendingStart.Clear();
            s_coroutines.Clear();
            s_pendingDestroys.Clear();
            LoggedExceptions.Clear();
            s_fixedAccumulator = 0f;
            Physics2DStep.Reset();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Input.Reset();
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null)
            {
                e = tie.InnerException;
            }
            LoggedExceptions.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        // ---- registration ----
        internal static void OnCreated(GameObject go)
        {
            s_live.Add(go);
            s_live.Add(go.transform);
        }

        internal static void RegisterAsset(Object asset)
        {
            s_assets.Add(asset);
        }

        internal static void OnComponentAdded(Component c)
        {
            s_live.Add(c);
            if (c is Behaviour b)
            {
                s_behaviours.Add(b);
            }
            if (c.gameObject.IsLive)
            {
                Activate(c);
            }
        }

        internal static void OnInstantiated(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root))
            {
                s_live.Add(go);
                foreach (Component c in go.m_components)
                {
                    s_live.Add(c);
                    if (c is Behaviour b)
                    {
                        s_behaviours.Add(b);
                    }
                }
            }
            if (root.IsLive)
            {
                OnActiveChanged(root, true);
            }
        }

        static List<GameObject> Hierarchy(GameObject root)
        {
            var list = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.gameObject);
                for (int i = t.m_children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.m_children[i]);
                }
            }
            return list;
        }

        internal static IEnumerable<Object> LiveObjects(Type type, bool includePrefabs)
        {
            // Destroyed objects are dropped here, so the list does not grow with every load.
            s_live.RemoveAll(o => o.m_destroyed);
            foreach (Object o in s_live.ToArray())
            {
                if (!type.IsInstanceOfType(o))
                {
                    continue;
                }
                GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                if (!includePrefabs && go != null && go.IsPrefab)
                {
                    continue;
                }
                yield return o;
            }
            foreach (Object o in s_assets.ToArray())
            {
                if (!o.m_destroyed && type.IsInstanceOfType(o))
                {
                    yield return o;
                }
            }
        }

        // ---- activation ----
        internal static void OnActiveChanged(GameObject go, bool live)
        {
            var components = new List<Component>();
            foreach (GameObject g in Hierarchy(go))
            {
                components.AddRange(g.m_components);
            }
            foreach (Component c in components)
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                if (live)
                {
                    if (c.gameObject.IsLive)
                    {
                        Activate(c);
                    }
                }
                else
                {
                    Deactivate(c);
                }
            }
        }

        static void Activate(Component c)
        {
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                CallMessage(c, "Awake", null);
                if (c.m_destroyed || !c.gameObject.IsLive)
                {
                    return;
                }
            }
            if (c is Behaviour b && b.enabled && !c.m_enabledCalled)
            {
                c.m_enabledCalled = true;
                CallMessage(c, "OnEnable", null);
            }
            if (!c.m_started && c is Behaviour && !s_pendingStart.Contains(c))
            {
                s_pendingStart.Add(c);
            }
        }

        static void Deactivate(Component c)
        {
            if (c.m_enabledCalled)
            {
                c.m_enabledCalled = false;
                CallMessage(c, "OnDisable", null);
            }
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.m_destroyed || !b.m_awoken || b.gameObject == null || !b.gameObject.IsLive)
            {
                return;
            }
            if (b.enabled)
            {
                Activate(b);
            }
            else if (b.m_enabledCalled)
            {
                b.m_enabledCalled = false;
                CallMessage(b, "OnDisable", null);
            }
        }

        static void RunPendingStarts()
        {
            for (int guard = 0; guard < 100 && s_pendingStart.Count > 0; guard++)
            {
                var ready = s_pendingStart.Where(c => c.m_destroyed || ((Behaviour)c).isActiveAndEnabled && !c.gameObject.IsPrefab).ToList();
                if (ready.Count == 0)
                {
                    return;
                }
                foreach (Component c in ready)
                {
                    s_pendingStart.Remove(c);
                }
                foreach (Component c in ready)
                {
                    if (!c.m_destroyed && !c.m_started)
                    {
                        c.m_started = true;
                        CallMessage(c, "Start", null);
                    }
                }
            }
        }

        static void CallAll(string message)
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (b.m_started && !b.m_destroyed && b.enabled && b.gameObject.IsLive)
                {
                    CallMessage(b, message, null);
                }
            }
        }

        // ---- messages ----
        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (s_messages)
            {
                if (s_messages.TryGetValue((type, name), out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            if (found == null || m.GetParameters().Length < found.GetParameters().Length)
                            {
                                found = m;
                            }
                        }
                    }
                }
                s_messages[(type, name)] = found;
                return found;
            }
        }

        // Calls a message by name on target, with or without its argument; true if it has one.
        internal static bool CallMessage(object target, string name, object arg)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Here any message returning an IEnumerator runs as a coroutine, Awake and Update
                // included; Unity runs Start this way but refuses coroutine versions of Awake and
                // Update.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return true;
        }

        internal static void SendMessage(GameObject go, string name, object arg, SendMessageOptions options)
        {
            if (!Object.IsAlive(go))
            {
                return;
            }
            var targets = go.GetComponents<Behaviour>();
            bool received = false;
            foreach (Behaviour b in targets)
            {
                if (!b.m_destroyed)
                {
                    received |= CallMessage(b, name, arg);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void RunPendingDestroys()
        {
            var due = s_pendingDestroys.Where(p => p.Value <= Time.time + 1e-6f).ToList();
            foreach (var p in due)
            {
                s_pendingDestroys.Remove(p);
            }
            foreach (var p in due)
            {
                if (Object.IsAlive(p.Key))
                {
                    DestroyNow(p.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = Hierarchy(go);
                var components = all.SelectMany(g => g.m_components).ToList();
                foreach (Component c in components)
                {
                    Deactivate(c);
                }
                foreach (Component c in components)
                {
                    if (c.m_awoken && !c.m_destroyed)
                    {
                        CallMessage(c, "OnDestroy", null);
                    }
                }
                foreach (Component c in components)
                {
                    Forget(c);
                }
                foreach (GameObject g in all)
                {
                    g.m_destroyed = true;
                }
                if (go.transform.parent != null)
                {
                    go.transform.AttachTo(null);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    // Destroying a Transform is silently skipped here; Unity also refuses but logs
                    // an error saying so.
                    return;
                }
                Deactivate(c);
                if (c.m_awoken)
                {
                    CallMessage(c, "OnDestroy", null);
                }
                Forget(c);
                c.gameObject.m_components.Remove(c);
            }
            else
            {
                // An asset such as a ScriptableObject gets only OnDestroy here; Unity calls
                // OnDisable on it first.
                CallMessage(obj, "OnDestroy", null);
                obj.m_destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            s_pendingStart.Remove(c);
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
            }
        }

        // ---- coroutines ----
        internal enum CoroutinePhase { Update, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co != null)
            {
                co.m_done = true;
                s_coroutines.Remove(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.Where(c => ReferenceEquals(c.m_owner, owner)).ToList())
            {
                StopCoroutine(owner, co);
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.m_done = true;
                    break;
                }
                if (co.m_done)
                {
                    break;
                }
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        co.m_done = true;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.Wait(current);
                return;
            }
            s_coroutines.Remove(co);
        }

        static void RunCoroutines(CoroutinePhase phase)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (!co.m_done && co.IsReady(phase))
                {
                    Step(co);
                }
            }
        }
    }
}
