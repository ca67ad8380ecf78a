// Stand-in for the game engine (UnityEngine): the copying behind Object.Instantiate (object tree, components and
// their serialized fields, references inside the copied tree pointing at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.SetActiveSilently(source.activeSelf);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            var srcT = source.transform;
            if (srcT is RectTransform && !(clone.transform is RectTransform)) clone.ReplaceTransform(typeof(RectTransform));
            var dstT = clone.transform;
            map[srcT] = dstT;
            dstT.CopyLocalFrom(srcT);
            foreach (var comp in source.GetComponentsInternal())
            {
                if (comp is Transform) continue;
                var copy = (Component)CreateInstance(comp.GetType());
                clone.AttachComponent(copy);
                if (comp is Behaviour b && copy is Behaviour cb) cb.SetEnabledSilently(b.enabled);
                map[comp] = copy;
            }
            foreach (var child in srcT.ChildrenSnapshot())
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentRaw(dstT);
            }
            return clone;
        }

        public static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFieldsDeep(pair.Key, pair.Value, map);
                }
            }
        }

        public static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                var o = RuntimeHelpers.GetUninitializedObject(type);
                if (o is Object uo) uo.RegisterAsNew();
                return o;
            }
        }

        private static bool IsEngineBase(Type t)
            => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        public static void CopyFieldsDeep(object source, object target, Dictionary<Object, Object> map)
        {
            var engineAssembly = typeof(Object).Assembly;
            for (var t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                var isEngineType = t.Assembly == engineAssembly;
                foreach (var f in t.GetFields(InstanceFields))
                {
                    if (f.IsLiteral || f.IsStatic) continue;
                    if (isEngineType)
                    {
                        if (f.IsNotSerialized) continue;
                        f.SetValue(target, Remap(f.GetValue(source), map));
                        continue;
                    }
                    if (!IsSerialized(f)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (f.Name.Contains("k__BackingField") && f.GetCustomAttribute<SerializeField>() == null) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) return false;
            return true;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var mapped)) return mapped;
            return value;
        }

        /// <summary>
        /// Unlike Unity, where a clone leaves a field Unity cannot serialize (a Dictionary, or a
        /// class without [Serializable]) at its constructor or initializer value, a
        /// declared-serialized field of such a type reaches the final return here. The clone then
        /// gets the source's reference, so both objects share one instance.
        /// </summary>
        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            if (depth > 8) return value;
            if (type.IsArray)
            {
                var src = (Array)value;
                var dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (var i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), type.GetElementType(), map, depth + 1), i);
                return dst;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)value;
                var dst = (IList)Activator.CreateInstance(type);
                var elementType = type.GetGenericArguments()[0];
                foreach (var item in src) dst.Add(CopyValue(item, elementType, map, depth + 1));
                return dst;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                // Every path to a [Serializable] object gets its own copy, even when two fields of
                // the source point at the same instance. Unity keeps such sharing within one
                // object for [SerializeReference] fields, so only plain serialized fields behave
                // as they do here.
                var copy = CreateInstance(type);
                CopyFieldsDeep(value, copy, map);
                return copy;
            }
            // Not serialized by the engine: the reference is kept.
            return value;
        }
    }
}
