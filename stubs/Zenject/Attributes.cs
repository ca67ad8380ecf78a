// Stand-in for Zenject (outside library), written from the program's calls: the injection attributes.
using System;

namespace Zenject
{
    /// <summary>Where a dependency is looked up: the whole chain, this container only, or its parents.</summary>
    public enum InjectSources
    {
        Any,
        Local,
        Parent,
        AnyParent,
    }

    /// <summary>Marks a constructor, field, property, method or parameter to be filled by the container.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter
        | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }

        public bool Optional { get; set; }

        public InjectSources Source { get; set; }
    }

    /// <summary>Same as [Inject(Optional = true)]: left at its default when nothing is bound.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class InjectOptionalAttribute : InjectAttribute
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }
}
