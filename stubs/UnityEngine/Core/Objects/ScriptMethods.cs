// Stand-in for the game engine (UnityEngine): the lookup of a script's message methods by name (cached per type).
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class ScriptMethods
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<Type, ScriptMethods> s_Cache = new ConcurrentDictionary<Type, ScriptMethods>();

        public MethodInfo Awake;
        public MethodInfo OnEnable;
        public MethodInfo Start;
        public MethodInfo Update;
        public MethodInfo LateUpdate;
        public MethodInfo FixedUpdate;
        public MethodInfo OnDisable;
        public MethodInfo OnDestroy;
        public MethodInfo OnApplicationQuit;
        public MethodInfo OnApplicationFocus;
        public MethodInfo OnApplicationPause;
        public MethodInfo OnGUI;

        public static ScriptMethods For(Type type) => s_Cache.GetOrAdd(type, Build);

        private static ScriptMethods Build(Type type)
        {
            return new ScriptMethods
            {
                Awake = Find(type, "Awake", 0),
                OnEnable = Find(type, "OnEnable", 0),
                Start = Find(type, "Start", 0),
                Update = Find(type, "Update", 0),
                LateUpdate = Find(type, "LateUpdate", 0),
                FixedUpdate = Find(type, "FixedUpdate", 0),
                OnDisable = Find(type, "OnDisable", 0),
                OnDestroy = Find(type, "OnDestroy", 0),
                OnApplicationQuit = Find(type, "OnApplicationQuit", 0),
                OnApplicationFocus = Find(type, "OnApplicationFocus", 1),
                OnApplicationPause = Find(type, "OnApplicationPause", 1),
                OnGUI = Find(type, "OnGUI", 0),
            };
        }

        /// <summary>The most derived method of that name with that many parameters, public or not, declared by the script classes.</summary>
        private static MethodInfo Find(Type type, string name, int parameterCount)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract && m.GetParameters().Length == parameterCount) return m;
                }
            }
            return null;
        }

        /// <summary>Method for SendMessage/StartCoroutine(string)/Invoke: no parameter, or one that accepts the value.</summary>
        public static MethodInfo FindMessage(Type type, string name, object value)
        {
            MethodInfo zero = null;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                    if (ps.Length == 0 && zero == null) zero = m;
                }
            }
            return zero;
        }
    }
}
