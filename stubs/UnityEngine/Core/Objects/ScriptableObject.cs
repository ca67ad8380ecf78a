// Stand-in for the game engine (UnityEngine): ScriptableObject and CreateInstance (Awake/OnEnable on creation).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var t in types)
                {
                    if (t != null && (t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        return CreateInstance(t);
                    }
                }
            }
            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type.Name + " couldn't be created: the type is abstract or not a ScriptableObject.");
                return null;
            }
            var instance = (ScriptableObject)ObjectCloner.CreateInstance(type);
            instance.AwakeAndEnable();
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void AwakeAndEnable()
        {
            var type = GetType();
            EngineLoop.CallScript(this, FindMethod(type, "Awake"));
            EngineLoop.CallScript(this, FindMethod(type, "OnEnable"));
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            var type = GetType();
            EngineLoop.CallScript(this, FindMethod(type, "OnDisable"));
            EngineLoop.CallScript(this, FindMethod(type, "OnDestroy"));
            base.DestroyNow();
        }

        internal override Object CloneObject()
        {
            var copy = (ScriptableObject)ObjectCloner.CreateInstance(GetType());
            ObjectCloner.CopyFieldsDeep(this, copy, new System.Collections.Generic.Dictionary<Object, Object>(System.Collections.Generic.ReferenceEqualityComparer.Instance) { [this] = copy });
            copy.AwakeAndEnable();
            return copy;
        }

        private static System.Reflection.MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it marks the object as changed so the
        /// editor saves it.
        /// </summary>
        public void SetDirty()
        {
        }
    }
}
