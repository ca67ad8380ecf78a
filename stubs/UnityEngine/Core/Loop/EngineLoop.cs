// Stand-in for the game engine (UnityEngine): the player loop. start/ registers the scenes (by build index, as code that
// creates the scene's objects), loads scene 0 and runs frames; each frame runs FixedUpdate (and the trigger messages), Start, Update, Invoke,
// coroutines, LateUpdate, OnGUI events, end-of-frame coroutines and deferred Destroy calls, and advances Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Time;
            public float Repeat;
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public double Time;
        }

        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly Stopwatch s_FrameClock = new Stopwatch();
        private static int s_DeferActivation;
        private static double s_LastFrameReal = -1;
        private static double s_FixedAccumulator;
        private static bool s_QuitRequested;
        private static bool s_QuitCancelled;
        private static LoopSynchronizationContext s_Context;

        /// <summary>Runs on the loop thread at the start of every frame, before any script (for task continuations).</summary>
        public static event Action BeforeUpdate;

        /// <summary>Runs on the loop thread after Update and coroutines, before LateUpdate.</summary>
        public static event Action AfterUpdate;

        /// <summary>Runs on the loop thread after LateUpdate, at the end of every frame.</summary>
        public static event Action AfterLateUpdate;

        /// <summary>Runs on the loop thread at the end of every frame, after end-of-frame coroutines.</summary>
        public static event Action EndOfFrame;

        public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == MainThreadId;
        public static bool IsStarted { get; private set; }
        public static bool HasQuit { get; private set; }
        public static int ExitCode { get; private set; }

        /// <summary>When set, every frame advances time by this many seconds instead of the real elapsed time.</summary>
        public static float? FixedFrameDelta { get; set; }

        internal static bool ActivationDeferred => s_DeferActivation > 0;
        internal static void BeginDeferActivation() => s_DeferActivation++;
        internal static void EndDeferActivation() => s_DeferActivation--;

        // ---- scenes ----

        /// <summary>Registers the code that builds scene <paramref name="buildIndex"/> (as the scene file would).</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.Register(buildIndex, name, build);

        /// <summary>Makes this thread the loop thread and loads scene 0 (scripts get Awake/OnEnable).</summary>
        public static void Start()
        {
            Start(0);
        }

        public static void Start(int firstScene)
        {
            BindToCurrentThread();
            IsStarted = true;
            HasQuit = false;
            s_QuitRequested = false;
            SceneManager.LoadSceneNow(firstScene, LoadSceneMode.Single);
        }

        private static void BindToCurrentThread()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_Context = new LoopSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
            if (!s_FrameClock.IsRunning) s_FrameClock.Start();
        }

        /// <summary>Runs frames until Application.Quit is called (or <paramref name="maxFrames"/> frames ran, if not negative).</summary>
        public static void Run(int maxFrames = -1)
        {
            if (!IsStarted) Start();
            var frames = 0;
            while (!HasQuit && (maxFrames < 0 || frames < maxFrames))
            {
                var begin = s_FrameClock.Elapsed.TotalSeconds;
                RunFrame();
                frames++;
                var fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                var remaining = 1.0 / fps - (s_FrameClock.Elapsed.TotalSeconds - begin);
                // Pacing differs from Unity here. A targetFrameRate of zero or below paces frames
                // at 60 per second, while Unity treats -1 as the platform's default rate, which on
                // desktop leaves frames unpaced.
                if (remaining > 0.0005 && FixedFrameDelta == null) Thread.Sleep(TimeSpan.FromSeconds(remaining));
            }
        }

        /// <summary>Runs frames until the condition holds or the frame budget runs out; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            if (!IsStarted) Start();
            for (var i = 0; i < maxFrames && !HasQuit; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        /// <summary>Runs one frame, time advancing by <paramref name="deltaTime"/> seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            RunFrameCore(deltaTime);
        }

        /// <summary>Runs one frame, time advancing by the real time since the last frame (or FixedFrameDelta).</summary>
        public static void RunFrame()
        {
            RunFrameCore(FixedFrameDelta);
        }

        private static void RunFrameCore(float? delta)
        {
            if (HasQuit) return;
            if (!IsStarted)
            {
                BindToCurrentThread();
                IsStarted = true;
            }
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
            AdvanceTime(delta);
            Input.BeginFrame();

            SceneManager.ProcessPendingLoads();
            RunPosted();
            Raise(BeforeUpdate);

            RunFixedUpdates();
            RunStarts();
            ForEachBehaviour(m => m.Update);
            RunInvokes();
            StepCoroutines(endOfFrame: false);
            Raise(AfterUpdate);
            RunStarts();
            ForEachBehaviour(m => m.LateUpdate);
            Raise(AfterLateUpdate);
            GuiEvents.Run(s_Behaviours.ToArray());
            StepCoroutines(endOfFrame: true);
            Raise(EndOfFrame);
            ProcessDestroys();
            Input.EndFrame();

            if (s_QuitRequested) DoQuit();
        }

        private static void AdvanceTime(float? delta)
        {
            var now = s_FrameClock.Elapsed.TotalSeconds;
            float unscaled;
            if (delta != null) unscaled = delta.Value;
            else if (s_LastFrameReal < 0) unscaled = 0f;
            else unscaled = (float)Math.Min(now - s_LastFrameReal, Time.maximumDeltaTime);
            s_LastFrameReal = now;
            if (Time.captureDeltaTime > 0f) unscaled = Time.captureDeltaTime;
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = unscaled;
            Time.s_UnscaledTime += unscaled;
            Time.s_DeltaTime = unscaled * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;
            Time.s_SmoothDeltaTime = Time.s_SmoothDeltaTime <= 0f ? Time.s_DeltaTime : Time.s_SmoothDeltaTime * 0.8f + Time.s_DeltaTime * 0.2f;
        }

        private static void RunFixedUpdates()
        {
            s_FixedAccumulator += Time.s_DeltaTime;
            var steps = 0;
            // This stub runs at most 8 fixed steps per frame. If it reaches that limit, it drops
            // any fixed time still left over. Unity instead limits catch-up only through
            // Time.maximumDeltaTime and keeps its fixed time in step with game time.
            while (s_FixedAccumulator >= Time.fixedDeltaTime && steps < 8)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_FixedUnscaledTime += Time.fixedDeltaTime;
                Time.s_InFixedTimeStep = true;
                try
                {
                    ForEachBehaviour(m => m.FixedUpdate);
                    Physics.SendTriggerMessages();
                }
                finally
                {
                    Time.s_InFixedTimeStep = false;
                }
                steps++;
            }
            if (steps == 8) s_FixedAccumulator = 0;
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- posted work (SynchronizationContext) ----

        /// <summary>Queues work for the loop thread; it runs at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            if (action != null) s_Posted.Enqueue(action);
        }

        private static void RunPosted()
        {
            var count = s_Posted.Count;
            for (var i = 0; i < count && s_Posted.TryDequeue(out var action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private sealed class LoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => EngineLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    EngineLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                    if (error != null) throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- behaviours ----

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            if (!s_Behaviours.Contains(behaviour)) s_Behaviours.Add(behaviour);
            if (!behaviour.m_Started) behaviour.m_StartPending = true;
        }

        internal static void UnregisterBehaviour(MonoBehaviour behaviour) => s_Behaviours.Remove(behaviour);

        private static void RunStarts()
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (!b.m_StartPending || b.m_Started || !b.isActiveAndEnabled) continue;
                b.m_Started = true;
                b.m_StartPending = false;
                var result = CallScript(b, b.Methods.Start);
                if (result is IEnumerator routine && b.isActiveAndEnabled) StartCoroutine(b, routine, "Start");
            }
        }

        private static void ForEachBehaviour(Func<ScriptMethods, MethodInfo> select)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (!b.m_Started || !b.isActiveAndEnabled) continue;
                var method = select(b.Methods);
                if (method != null) CallScript(b, method);
            }
        }

        /// <summary>Calls a script message; an exception is logged as the engine does and the loop goes on.</summary>
        internal static object CallScript(Object target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args == null || args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }

        /// <summary>Sends OnApplicationFocus(bool) to every active script (the start calls it when the window focus changes).</summary>
        public static void SendApplicationFocus(bool focus)
        {
            Application.s_IsFocused = focus;
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.isActiveAndEnabled) CallScript(b, b.Methods.OnApplicationFocus, focus);
            }
            Application.RaiseFocusChanged(focus);
        }

        /// <summary>Sends OnApplicationPause(bool) to every active script.</summary>
        public static void SendApplicationPause(bool pause)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.isActiveAndEnabled) CallScript(b, b.Methods.OnApplicationPause, pause);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == owner || ReferenceEquals(c.m_Owner, owner))
                {
                    if (match == null || match(c)) Finish(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_Coroutines.Remove(c);
        }

        private static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                var top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = yielded;
                c.m_WaitFrame = Time.frameCount;
                if (yielded is WaitForSeconds wfs) c.m_ResumeAt = Time.timeAsDouble + wfs.m_Seconds;
                return;
            }
        }

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            var wait = c.m_Wait;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (wait)
            {
                case null:
                    return Time.frameCount > c.m_WaitFrame;
                case WaitForSeconds _:
                    return Time.frameCount > c.m_WaitFrame && Time.timeAsDouble >= c.m_ResumeAt;
                // WaitForFixedUpdate resumes at a different point than in Unity. Here it resumes
                // in the coroutine pass after Update on the next frame. Unity resumes it right
                // after a FixedUpdate step, so in Unity a frame with no fixed step keeps the
                // coroutine waiting.
                case WaitForFixedUpdate _:
                    return Time.frameCount > c.m_WaitFrame;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                // Yielding a Task waits until the task completes in this stub. Unity gives no
                // special meaning to a Task and resumes after one frame, as for any other unknown
                // object.
                case System.Threading.Tasks.Task task:
                    return task.IsCompleted;
                default:
                    return Time.frameCount > c.m_WaitFrame;
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner != null && (c.m_Owner.m_Destroyed || c.m_Owner.gameObject == null || !c.m_Owner.gameObject.activeInHierarchy))
                {
                    Finish(c);
                    continue;
                }
                bool ready;
                try
                {
                    ready = IsReady(c, endOfFrame);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    continue;
                }
                if (ready) Step(c);
            }
        }

        // ---- invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.timeAsDouble + Math.Max(0f, delay), Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
            => s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => s_Invokes.Any(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));

        private static void RunInvokes()
        {
            var now = Time.timeAsDouble;
            foreach (var entry in s_Invokes.OrderBy(e => e.Time).ToArray())
            {
                if (entry.Time > now || !s_Invokes.Contains(entry)) continue;
                if (entry.Owner.m_Destroyed)
                {
                    s_Invokes.Remove(entry);
                    continue;
                }
                if (entry.Repeat > 0f) entry.Time += entry.Repeat;
                else s_Invokes.Remove(entry);
                if (!entry.Owner.gameObject.activeInHierarchy) continue;
                var method = ScriptMethods.FindMessage(entry.Owner.GetType(), entry.Method, null);
                if (method == null || method.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
                    continue;
                }
                CallScript(entry.Owner, method);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target.m_DestroyPending && delay <= 0f)
            {
                foreach (var p in s_Destroys)
                {
                    if (ReferenceEquals(p.Target, target)) p.Time = Math.Min(p.Time, Time.timeAsDouble);
                }
                return;
            }
            target.m_DestroyPending = true;
            s_Destroys.Add(new PendingDestroy { Target = target, Time = Time.timeAsDouble + Math.Max(0f, delay) });
        }

        /// <summary>Destroys now the objects whose Destroy was called (and whose delay ran out).</summary>
        public static void ProcessDestroys()
        {
            var now = Time.timeAsDouble;
            foreach (var p in s_Destroys.ToArray())
            {
                if (p.Time > now) continue;
                s_Destroys.Remove(p);
                if (Object.IsAlive(p.Target)) p.Target.DestroyNow();
            }
        }

        // ---- quit ----

        internal static void RequestQuit(int exitCode)
        {
            s_QuitRequested = true;
            ExitCode = exitCode;
        }

        /// <summary>Called from OnApplicationQuit, it cancels the quit in progress: the player keeps running.</summary>
        internal static void CancelQuitRequest()
        {
            s_QuitRequested = false;
            s_QuitCancelled = true;
        }

        private static void DoQuit()
        {
            s_QuitRequested = false;
            if (!Application.AskWantsToQuit()) return;
            s_QuitCancelled = false;
            foreach (var b in s_Behaviours.ToArray())
            {
                if (Object.IsAlive(b)) CallScript(b, b.Methods.OnApplicationQuit);
            }
            if (s_QuitCancelled) return;
            Application.RaiseQuitting();
            HasQuit = true;
            SceneManager.UnloadAllForQuit();
            ProcessDestroys();
        }

        /// <summary>Destroys every object and clears loop state and time (for a fresh start, e.g. between tests).</summary>
        public static void Reset()
        {
            SceneManager.UnloadAllForQuit();
            foreach (var o in Object.LiveSnapshot())
            {
                if (o is GameObject go && go.transform.parent == null) go.DestroyNow();
            }
            foreach (var o in Object.LiveSnapshot())
            {
                if (!(o is Component)) o.DestroyNow();
            }
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            s_DeferActivation = 0;
            s_LastFrameReal = -1;
            s_FixedAccumulator = 0;
            s_QuitRequested = false;
            HasQuit = false;
            IsStarted = false;
            ExitCode = 0;
            Time.ResetForLoop();
            SceneManager.Clear();
            Input.ResetState();
        }
    }
}
