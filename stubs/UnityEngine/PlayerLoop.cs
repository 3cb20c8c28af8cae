// Stand-in for the Unity engine's player loop (the engine is a host and is not rebuilt): messages
// found by name through reflection, coroutines, InvokeRepeating timers, Destroy at the end of the
// frame and Application.Quit. The host (example/, tests) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public int readyFrame;
            public float until;
            public bool done;
        }

        private class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public float next;
            public float rate;
        }

        private static readonly List<GameObject> s_scene = new List<GameObject>();
        private static readonly HashSet<Component> s_started = new HashSet<Component>();
        private static readonly List<Routine> s_routines = new List<Routine>();
        private static readonly List<Timer> s_timers = new List<Timer>();
        private static readonly List<Object> s_toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool s_quitRequested;

        private static int frameCount;

        public static bool HasQuit { get; private set; }

        /// <summary>Empties the scene and the loop's state, for a new start in the same process.</summary>
        public static void Reset()
        {
            s_scene.Clear();
            s_started.Clear();
            s_routines.Clear();
            s_timers.Clear();
            s_toDestroy.Clear();
            s_quitRequested = false;
            HasQuit = false;
            Input.held.Clear();
            Input.heldBefore.Clear();
            Screen.pending = null;
        }

        public static IEnumerable<GameObject> SceneObjects
        {
            get { return s_scene.Where(go => !go.destroyed).ToArray(); }
        }

        /// <summary>Runs frames until Application.Quit, until the condition holds, or until the time is up.</summary>
        public static void Run(Func<bool> until = null, double seconds = double.PositiveInfinity)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!HasQuit && (until == null || !until()) && clock.Elapsed.TotalSeconds < seconds)
            {
                RunFrame();
            }
        }

        /// <summary>One frame; false once the loop has quit.</summary>
        public static bool RunFrame()
        {
            if (HasQuit)
            {
                return false;
            }
            float frameStart = Time.realtimeSinceStartup;
            frameCount++;

            foreach (MonoBehaviour behaviour in LiveBehaviours(true))
            {
                if (behaviour.destroyed || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (s_started.Add(behaviour))
                {
                    Send(behaviour, "Start");
                }
                // Only Start and Update are sent each frame, while Unity also sends FixedUpdate,
                // LateUpdate and rendering messages.
                Send(behaviour, "Update");
            }

            float now = Time.realtimeSinceStartup;
            foreach (Timer timer in s_timers.ToArray())
            {
                if (timer.owner.destroyed)
                {
                    s_timers.Remove(timer);
                }
                else if (now >= timer.next && s_timers.Contains(timer))
                {
                    // Timers run on real time since startup here, while Unity's InvokeRepeating
                    // follows scaled game time.
                    timer.next = timer.rate > 0 ? now + timer.rate : float.MaxValue;
                    Send(timer.owner, timer.method);
                }
            }

            foreach (Routine routine in s_routines.ToArray())
            {
                if (!(routine.wait is WaitForEndOfFrame) && Ready(routine))
                {
                    Step(routine);
                }
            }
            foreach (Routine routine in s_routines.ToArray())
            {
                if (routine.wait is WaitForEndOfFrame && routine.readyFrame <= frameCount + 1)
                {
                    Step(routine);
                }
            }
            // Routines end here only when finished or when their owner is destroyed, so they keep
            // running on inactive objects, while Unity stops a GameObject's coroutines when it is
            // deactivated.
            s_routines.RemoveAll(r => r.done || r.owner.destroyed);

            foreach (Object obj in s_toDestroy.ToArray())
            {
                DestroyNow(obj);
            }
            s_toDestroy.Clear();
            Input.heldBefore.Clear();
            Input.heldBefore.UnionWith(Input.held);
            Input.held.Clear();
            Screen.EndFrame();

            if (s_quitRequested)
            {
                foreach (MonoBehaviour behaviour in LiveBehaviours(false))
                {
                    Send(behaviour, "OnApplicationQuit");
                }
                HasQuit = true;
                return false;
            }

            if (Application.targetFrameRate > 0)
            {
                float rest = 1f / Application.targetFrameRate - (Time.realtimeSinceStartup - frameStart);
                if (rest > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            return true;
        }

        private static IEnumerable<MonoBehaviour> LiveBehaviours(bool activeOnly)
        {
            return s_scene.Where(go => !go.destroyed && (!activeOnly || go.activeInHierarchy))
                .SelectMany(go => go.components).OfType<MonoBehaviour>().Where(b => !b.destroyed).ToArray();
        }

        private static bool Ready(Routine routine)
        {
            if (routine.readyFrame > frameCount)
            {
                return false;
            }
            if (routine.wait is WaitForSeconds)
            {
                // Counts real time since startup, while Unity's WaitForSeconds counts scaled game
                // time.
                return Time.realtimeSinceStartup >= routine.until;
            }
            if (routine.wait is WWW www)
            {
                return www.isDone;
            }
            // Any other yielded value, a Coroutine included, resumes on the next frame, while
            // Unity waits for a yielded Coroutine to finish.
            return true;
        }

        private static void Step(Routine routine)
        {
            if (routine.done || routine.owner.destroyed)
            {
                routine.done = true;
                return;
            }
            try
            {
                if (!routine.body.MoveNext())
                {
                    routine.done = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in coroutine of {0}: {1}", routine.owner.GetType().Name, ex);
                routine.done = true;
                return;
            }
            routine.wait = routine.body.Current;
            routine.readyFrame = frameCount + 1;
            if (routine.wait is WaitForSeconds delay)
            {
                routine.until = Time.realtimeSinceStartup + delay.seconds;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            Step(routine);
            if (!routine.done)
            {
                s_routines.Add(routine);
            }
            return new Coroutine();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_timers.Add(new Timer { owner = owner, method = method, next = Time.realtimeSinceStartup + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_timers.RemoveAll(t => t.owner == owner && t.method == method);
        }

        internal static void Register(GameObject go)
        {
            s_scene.Add(go);
        }

        internal static void RequestQuit()
        {
            s_quitRequested = true;
        }

        /// <summary>Calls a message method by name, public or not, declared here or inherited.</summary>
        internal static void Send(Component target, string message)
        {
            MethodInfo method;
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, message), out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // A message that returns IEnumerator, such as Start, runs as a coroutine.
                if (method.Invoke(target, null) is IEnumerator routine)
                {
                    StartCoroutine((MonoBehaviour)target, routine);
                }
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("Exception in {0}.{1}: {2}", type.Name, message, ex.InnerException);
            }
        }

        internal static void MarkDestroy(Object obj)
        {
            if (!(obj is null) && !s_toDestroy.Contains(obj))
            {
                s_toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in go.components.ToArray())
                {
                    DestroyNow(component);
                }
                go.transform.parent = null;
                go.destroyed = true;
                s_scene.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour)
                {
                    // Sent to every destroyed MonoBehaviour here, while Unity sends OnDestroy only
                    // to objects that have been active.
                    Send(component, "OnDestroy");
                }
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }
    }
}
