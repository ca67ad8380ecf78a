// Stand-in for Zenject (outside library), written from the program's calls: what the container injects into a type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject.Internal
{
    /// <summary>One thing to fill: a constructor/method parameter, a field or a property.</summary>
    public class InjectableInfo
    {
        public Type MemberType;
        public string MemberName;
        public object Identifier;
        public bool Optional;
        public InjectSources Source;
        public bool HasDefaultValue;
        public object DefaultValue;
        public Action<object, object> Setter;
    }

    public class InjectMethodInfo
    {
        public MethodInfo Method;
        public List<InjectableInfo> Parameters;
    }

    /// <summary>
    /// The constructor to call and the [Inject] members of a type (inherited ones too, base class
    /// members first), read once by reflection and cached.
    /// </summary>
    public class TypeInjectInfo
    {
        private static readonly Dictionary<Type, TypeInjectInfo> s_cache = new Dictionary<Type, TypeInjectInfo>();

        public ConstructorInfo Constructor;
        public List<InjectableInfo> ConstructorParameters = new List<InjectableInfo>();
        public List<InjectableInfo> Members = new List<InjectableInfo>();
        public List<InjectMethodInfo> Methods = new List<InjectMethodInfo>();

        public static TypeInjectInfo Get(Type type)
        {
            lock (s_cache)
            {
                if (!s_cache.TryGetValue(type, out var info))
                {
                    info = Analyze(type);
                    s_cache[type] = info;
                }
                return info;
            }
        }

        private static TypeInjectInfo Analyze(Type type)
        {
            var info = new TypeInjectInfo();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            if (!type.IsAbstract && !type.IsInterface)
            {
                info.Constructor = ChooseConstructor(type);
                if (info.Constructor != null)
                {
                    info.ConstructorParameters = info.Constructor.GetParameters().Select(p => FromParameter(p)).ToList();
                }
            }

            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(flags))
                {
                    var attr = field.GetCustomAttribute<InjectAttribute>(true);
                    if (attr == null)
                    {
                        continue;
                    }
                    var f = field;
                    info.Members.Add(FromAttribute(attr, f.FieldType, f.Name, (o, v) => f.SetValue(o, v)));
                }

                foreach (var property in t.GetProperties(flags))
                {
                    var attr = property.GetCustomAttribute<InjectAttribute>(true);
                    if (attr == null)
                    {
                        continue;
                    }
                    Action<object, object> setter;
                    if (property.CanWrite)
                    {
                        var p = property;
                        setter = (o, v) => p.SetValue(o, v);
                    }
                    else
                    {
                        var backing = t.GetField("<" + property.Name + ">k__BackingField", flags);
                        if (backing == null)
                        {
                            throw new ZenjectException($"Cannot inject into read-only property '{property.Name}' of '{t}'");
                        }
                        setter = (o, v) => backing.SetValue(o, v);
                    }
                    info.Members.Add(FromAttribute(attr, property.PropertyType, property.Name, setter));
                }

                foreach (var method in t.GetMethods(flags))
                {
                    if (method.GetCustomAttribute<InjectAttribute>(true) == null)
                    {
                        continue;
                    }
                    info.Methods.Add(new InjectMethodInfo
                    {
                        Method = method,
                        Parameters = method.GetParameters().Select(p => FromParameter(p)).ToList(),
                    });
                }
            }

            return info;
        }

        private static ConstructorInfo ChooseConstructor(Type type)
        {
            var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = all.Where(c => c.GetCustomAttribute<InjectAttribute>() != null).ToList();
            if (marked.Count > 1)
            {
                throw new ZenjectException($"Found multiple constructors marked [Inject] on type '{type}'");
            }
            if (marked.Count == 1)
            {
                return marked[0];
            }
            var candidates = all.Where(c => c.IsPublic).ToArray();
            if (candidates.Length == 0)
            {
                candidates = all;
            }
            if (candidates.Length == 0)
            {
                return null;
            }
            // With several constructors and none marked, the one with the fewest parameters is used.
            return candidates.OrderBy(c => c.GetParameters().Length).First();
        }

        private static InjectableInfo FromParameter(ParameterInfo parameter)
        {
            var attr = parameter.GetCustomAttribute<InjectAttribute>(true);
            var info = FromAttribute(attr, parameter.ParameterType, parameter.Name, null);
            if (parameter.HasDefaultValue)
            {
                info.HasDefaultValue = true;
                info.DefaultValue = parameter.DefaultValue;
                info.Optional = true;
            }
            return info;
        }

        private static InjectableInfo FromAttribute(InjectAttribute attr, Type memberType, string name, Action<object, object> setter)
        {
            return new InjectableInfo
            {
                MemberType = memberType,
                MemberName = name,
                Identifier = attr?.Id,
                Optional = attr != null && attr.Optional,
                Source = attr?.Source ?? InjectSources.Any,
                Setter = setter,
            };
        }
    }
}
