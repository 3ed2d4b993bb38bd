// Stand-in for the Unity player loop (not a Unity API): keeps the live objects, sends the Unity
// messages in Unity's order, and runs frames: Time, Start/Update, coroutines, Invoke, the awaited
// WaitForSeconds and every other await continuation (a main-thread SynchronizationContext),
// tweens, physics, end-of-frame Destroy and scene loads. Tests call Tick on a simulated clock;
// the host calls it in real time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Objects register themselves on creation, and per-behaviour flags (awoken, enable sent,
    /// started, destroyed) keep each message to one delivery until its opposite runs. Build and
    /// scene loads hold messages with Suspend while a builder runs, fill unset fields through
    /// SceneData, then Activate each new root, which walks the active children depth first sending
    /// Awake then OnEnable. Tick starts pending behaviours, lets the network hook dispatch, sends
    /// Update, then steps coroutines, invokes and timers and drains posted continuations before and
    /// after the physics and tween hooks. Destroy requests wait for the frame's end, and a
    /// requested scene is built only after them.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        private static readonly List<(float due, bool unscaled, TaskCompletionSource<bool> done)> s_timers = new List<(float, bool, TaskCompletionSource<bool>)>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly MainThreadContext s_context = new MainThreadContext();
        private static int s_suspended;
        private static readonly List<GameObject> s_createdWhileSuspended = new List<GameObject>();
        private static string s_pendingScene;
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();

        /// <summary>Steps tweens each frame (scaled delta, unscaled delta); set by the tween stand-in.</summary>
        internal static Action<float, float> s_tweenTick;
        /// <summary>Steps rigid bodies each frame; set by the physics stand-in.</summary>
        internal static Action<float> s_physicsTick;
        /// <summary>Dispatches what the network brought, each frame after Start and before Update; set by the Photon stand-in.</summary>
        internal static Action s_networkTick;
        /// <summary>Clears the libraries' own state on Reset.</summary>
        internal static event Action s_onReset;

        /// <summary>Error and exception lines logged since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();

        public static bool QuitRequested { get; internal set; }
        public static string ActiveScene { get; private set; } = "";

        internal class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public float due;
            public float repeat;
        }

        // ------------------------------------------------------------ setup

        /// <summary>Makes this thread the main thread: await continuations come back to it.</summary>
        public static void UseThisThread() => SynchronizationContext.SetSynchronizationContext(s_context);

        /// <summary>Destroys every object and clears the loop, the clock and the libraries' state.</summary>
        public static void Reset()
        {
            UseThisThread();
            // Assets (prefabs, the blanks of loaded data) are not scene objects: as in Unity they
            // outlive the world, so the caches that hold them stay usable.
            foreach (var go in s_objects.ToList()) if (!go.m_destroyed && !go.m_isAsset && go.transform.parent == null) DestroyNow(go);
            s_objects.RemoveAll(go => go.m_destroyed || !go.m_isAsset);
            s_coroutines.Clear();
            s_invokes.Clear();
            s_timers.Clear();
            s_destroyQueue.Clear();
            s_createdWhileSuspended.Clear();
            while (s_context.TryTake(out _)) { }
            s_pendingScene = null;
            ActiveScene = "";
            QuitRequested = false;
            Errors.Clear();
            Time.Reset();
            Input.Reset();
            s_onReset?.Invoke();
        }

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        /// <summary>Builds an object tree without sending messages; Activate sends them afterwards.</summary>
        public static IDisposable Suspend()
        {
            s_suspended++;
            return new Resume();
        }

        private sealed class Resume : IDisposable
        {
            private bool m_done;
            public void Dispose()
            {
                if (m_done) return;
                m_done = true;
                if (--s_suspended == 0) s_createdWhileSuspended.Clear();
            }
        }

        // ------------------------------------------------------------ the frame loop

        public static void Tick(float deltaTime)
        {
            UseThisThread();
            Time.Advance(deltaTime);

            foreach (var mb in LiveBehaviours().Where(b => !b.m_started && b.isActiveAndEnabled).ToList())
            {
                if (mb.m_destroyed || mb.m_started || !mb.isActiveAndEnabled) continue;
                mb.m_started = true;
                Send(mb, "Start");
            }
            // Between Start and Update, where PUN dispatches in FixedUpdate: a scene's Start runs
            // before what the network brought for it.
            s_networkTick?.Invoke();
            foreach (var mb in LiveBehaviours().ToList())
            {
                if (!mb.m_destroyed && mb.m_started && mb.isActiveAndEnabled) Send(mb, "Update");
            }

            StepCoroutines();
            StepInvokes();
            StepTimers();
            Drain();
            // Physics steps once per frame here, with the frame's whole delta and after Update,
            // whereas Unity runs FixedUpdate and physics at a fixed timestep, zero or more times
            // per frame, before Update.
            s_physicsTick?.Invoke(Time.deltaTime);
            s_tweenTick?.Invoke(Time.deltaTime, Time.unscaledDeltaTime);
            Drain();
            ProcessDestroyQueue();
            if (s_pendingScene != null) LoadPendingScene();
            Input.EndFrame();
        }

        /// <summary>Runs frames of 1/fps seconds for the given time.</summary>
        public static void Run(float seconds, float fps = 60f)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds * fps));
            for (int i = 0; i < frames && !QuitRequested; i++) Tick(1f / fps);
        }

        /// <summary>Runs frames until the condition holds; false when maxSeconds pass first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float fps = 60f)
        {
            for (float t = 0; t < maxSeconds; t += 1f / fps)
            {
                if (condition()) return true;
                Tick(1f / fps);
            }
            return condition();
        }

        /// <summary>Runs the queued await continuations on this thread.</summary>
        public static void Drain()
        {
            for (int i = 0; i < 100000 && s_context.TryTake(out var work); i++)
            {
                try { work.callback(work.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void StepCoroutines()
        {
            foreach (var c in s_coroutines.ToList())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; continue; }
                if (c.Ready) c.Step();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        private static void StepInvokes()
        {
            foreach (var entry in s_invokes.ToList())
            {
                if (entry.owner.m_destroyed) { s_invokes.Remove(entry); continue; }
                if (Time.time < entry.due || !s_invokes.Contains(entry)) continue;
                if (entry.repeat > 0) entry.due += entry.repeat; else s_invokes.Remove(entry);
                if (!entry.owner.gameObject.activeInHierarchy && entry.repeat > 0) continue;
                try { entry.method.Invoke(entry.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        internal static Task Delay(float seconds, bool unscaled)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            s_timers.Add(((unscaled ? Time.unscaledTime : Time.time) + seconds, unscaled, done));
            return done.Task;
        }

        private static void StepTimers()
        {
            var due = s_timers.Where(t => (t.unscaled ? Time.unscaledTime : Time.time) >= t.due).ToList();
            foreach (var t in due)
            {
                s_timers.Remove(t);
                t.done.TrySetResult(true);
            }
        }

        // ------------------------------------------------------------ objects and messages

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
            if (s_suspended > 0) s_createdWhileSuspended.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects() => s_objects.Where(g => !g.m_destroyed && !g.m_isAsset).ToList();

        private static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (var go in s_objects.ToList())
            {
                if (go.m_destroyed || go.m_isAsset) continue;
                foreach (var c in go.m_components.ToList()) if (c is MonoBehaviour mb && !mb.m_destroyed) yield return mb;
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (s_suspended > 0 || component.gameObject.m_isAsset || !component.gameObject.activeInHierarchy) return;
            if (component is MonoBehaviour mb) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
            }
            if (!mb.m_destroyed && mb.enabled && !mb.m_enableSent && mb.gameObject.activeInHierarchy)
            {
                mb.m_enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        /// <summary>Sends Awake and OnEnable to the active part of a tree.</summary>
        public static void Activate(GameObject root)
        {
            if (s_suspended > 0 || root.m_isAsset || root.m_destroyed || !root.activeInHierarchy) return;
            foreach (var c in root.m_components.ToList())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed && root.activeInHierarchy) Wake(mb);
            }
            foreach (Transform child in root.transform)
            {
                if (child.gameObject.m_activeSelf) Activate(child.gameObject);
            }
        }

        internal static List<MonoBehaviour> CollectBehaviours(GameObject root) =>
            root.SelfAndDescendants().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_components.OfType<MonoBehaviour>()).Where(m => m.m_enableSent).ToList();

        internal static void Deactivate(List<MonoBehaviour> behaviours)
        {
            foreach (var mb in behaviours)
            {
                if (mb.m_destroyed || !mb.m_enableSent || mb.gameObject.activeInHierarchy) continue;
                mb.m_enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || s_suspended > 0 || !mb.m_awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.m_enableSent) { mb.m_enableSent = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.m_enableSent) { mb.m_enableSent = false; Send(mb, "OnDisable"); }
        }

        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(MonoBehaviour mb, string message, object argument = null)
        {
            var key = (mb.GetType(), message);
            if (!s_messages.TryGetValue(key, out var method))
            {
                method = null;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == (argument == null ? 0 : 1));
                }
                s_messages[key] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(mb, argument == null ? null : new[] { argument });
                // An IEnumerator Start runs as a coroutine, as in Unity.
                if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Sends a message with one argument to every enabled MonoBehaviour of the object.</summary>
        internal static void SendToObject(GameObject go, string message, object argument)
        {
            foreach (var mb in go.m_components.OfType<MonoBehaviour>().ToList())
                if (!mb.m_destroyed && mb.isActiveAndEnabled) Send(mb, message, argument);
        }

        // ------------------------------------------------------------ destroy

        internal static void QueueDestroy(Object obj) => s_destroyQueue.Add(obj);

        private static void ProcessDestroyQueue()
        {
            var queued = s_destroyQueue.ToList();
            s_destroyQueue.Clear();
            foreach (var obj in queued)
            {
                if (!obj.m_destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    var all = go.SelfAndDescendants().ToList();
                    Deactivate0(all);
                    foreach (var g in all)
                        foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToList())
                            if (mb.m_awoken && !mb.m_destroyed) Send(mb, "OnDestroy");
                    go.transform.DetachFromParent();
                    foreach (var g in all)
                    {
                        foreach (var c in g.m_components) c.m_destroyed = true;
                        g.m_destroyed = true;
                        s_objects.Remove(g);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component.");
                    break;
                case Component component:
                    if (component is MonoBehaviour m)
                    {
                        if (m.m_enableSent) { m.m_enableSent = false; Send(m, "OnDisable"); }
                        if (m.m_awoken) Send(m, "OnDestroy");
                    }
                    component.gameObject.m_components.Remove(component);
                    component.m_destroyed = true;
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void Deactivate0(List<GameObject> all)
        {
            foreach (var g in all)
                foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToList())
                    if (mb.m_enableSent && !mb.m_destroyed) { mb.m_enableSent = false; Send(mb, "OnDisable"); }
        }

        // ------------------------------------------------------------ scenes

        internal static void RequestScene(string name)
        {
            // An unknown scene name throws here, whereas Unity logs this error and goes on.
            if (!s_scenes.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            s_pendingScene = name;
        }

        /// <summary>Loads a requested scene now (a frame does this at its end).</summary>
        public static void LoadPendingScene()
        {
            string name = s_pendingScene;
            s_pendingScene = null;
            if (name == null) return;
            foreach (var go in s_objects.ToList())
            {
                if (!go.m_destroyed && !go.m_isAsset && go.transform.parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
            }
            s_destroyQueue.Clear();
            ActiveScene = name;
            Build(s_scenes[name]);
        }

        /// <summary>
        /// Runs a builder with messages held, fills the blanks it left, then wakes what it made;
        /// an asset (a prefab) is never woken.
        /// </summary>
        public static List<GameObject> Build(Action build, bool asset = false)
        {
            var created = new List<GameObject>();
            using (Suspend())
            {
                int start = s_createdWhileSuspended.Count;
                build();
                created = s_createdWhileSuspended.Skip(start).ToList();
                foreach (var go in created.ToList())
                    foreach (var c in go.m_components.ToList()) SceneData.FillBlanks(c, go, asset);
                created = s_createdWhileSuspended.Skip(start).ToList();
                foreach (var go in created) go.m_isAsset |= asset;
            }
            if (!asset) foreach (var go in created.Where(g => g.transform.parent == null).ToList()) Activate(go);
            return created;
        }

        // ------------------------------------------------------------ the main-thread context

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => m_queue.Enqueue((d, state));
            /// <summary>
            /// Send runs the callback at once on whatever thread calls it, whereas Unity's context
            /// does so only on the main thread and, from another thread, queues the work and waits
            /// for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public bool TryTake(out (SendOrPostCallback callback, object state) work) => m_queue.TryDequeue(out work);
        }
    }
}
