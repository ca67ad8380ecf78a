// Stand-in for the game engine (UnityEngine): MonoBehaviour, the script base class. Its message methods (Awake, OnEnable,
// Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, ...) are found by reflection and called by EngineLoop.
using System;
using System.Collections;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_StartPending;
        private CancellationTokenSource m_DestroyCts;

        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

        public CancellationToken destroyCancellationToken
        {
            get
            {
                if (m_DestroyCts == null)
                {
                    m_DestroyCts = new CancellationTokenSource();
                    if (m_Destroyed) m_DestroyCts.Cancel();
                }
                return m_DestroyCts.Token;
            }
        }

        public static void print(object message) => Debug.Log(message);

        internal ScriptMethods Methods => ScriptMethods.For(GetType());

        internal override void OnGameObjectActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.CallScript(this, Methods.Awake);
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return;
            }
            base.OnGameObjectActivated();
        }

        internal override void OnBehaviourEnabled()
        {
            EngineLoop.RegisterBehaviour(this);
            EngineLoop.CallScript(this, Methods.OnEnable);
        }

        internal override void OnBehaviourDisabled()
        {
            EngineLoop.UnregisterBehaviour(this);
            EngineLoop.CallScript(this, Methods.OnDisable);
        }

        internal override void OnGameObjectDeactivated()
        {
            base.OnGameObjectDeactivated();
            EngineLoop.StopCoroutines(this, null);
        }

        internal override void OnComponentDestroying()
        {
            base.OnComponentDestroying();
            EngineLoop.StopCoroutines(this, null);
            EngineLoop.CancelInvokes(this, null);
            EngineLoop.UnregisterBehaviour(this);
            if (m_Awoken) EngineLoop.CallScript(this, Methods.OnDestroy);
            m_DestroyCts?.Cancel();
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = ScriptMethods.FindMessage(GetType(), methodName, value);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return null;
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }

        [Obsolete("StartCoroutine_Auto has been deprecated. Use StartCoroutine instead")]
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null) EngineLoop.StopCoroutines(this, c => ReferenceEquals(c.m_Routine, routine));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) EngineLoop.StopCoroutines(this, c => ReferenceEquals(c, routine));
        }

        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.m_MethodName == methodName);

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, null);

        // ---- invoke ----

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }

    /// <summary>
    /// Derives straight from Exception in this stub, whereas Unity's UnityException derives from
    /// SystemException, so a catch (SystemException) block catches the engine's exception but not
    /// this one.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }

        public UnityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// As with UnityException above, Unity derives MissingReferenceException,
    /// MissingComponentException and UnassignedReferenceException from SystemException, while this
    /// stub derives them from Exception.
    /// </summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException()
        {
        }

        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException()
        {
        }

        public MissingComponentException(string message) : base(message)
        {
        }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException()
        {
        }

        public UnassignedReferenceException(string message) : base(message)
        {
        }
    }
}
