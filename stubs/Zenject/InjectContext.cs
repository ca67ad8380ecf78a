// Stand-in for Zenject (outside library), written from the program's calls: what is being resolved, for whom.
using System;

namespace Zenject
{
    /// <summary>
    /// Describes one lookup: the container asked, the wanted type and id, and the object being built
    /// (binding conditions such as WhenInjectedInto test ObjectType).
    /// </summary>
    public class InjectContext
    {
        public InjectContext()
        {
        }

        public InjectContext(DiContainer container, Type memberType) : this(container, memberType, null, false)
        {
        }

        public InjectContext(DiContainer container, Type memberType, object identifier, bool optional)
        {
            Container = container;
            MemberType = memberType;
            Identifier = identifier;
            Optional = optional;
        }

        public DiContainer Container { get; set; }

        public Type MemberType { get; set; }

        public object Identifier { get; set; }

        public bool Optional { get; set; }

        public InjectSources SourceType { get; set; }

        public Type ObjectType { get; set; }

        public object ObjectInstance { get; set; }

        public string MemberName { get; set; }

        public InjectContext ParentContext { get; set; }

        public object FallBackValue { get; set; }

        internal bool HasFallBackValue { get; set; }

        public InjectContext CreateSubContext(Type memberType, object identifier = null)
        {
            return new InjectContext(Container, memberType, identifier, false)
            {
                ParentContext = this,
                ObjectType = ObjectType,
                ObjectInstance = ObjectInstance,
            };
        }

        internal InjectContext Clone()
        {
            return (InjectContext)MemberwiseClone();
        }
    }

    /// <summary>An extra argument given to Instantiate/WithArguments/Create, matched to a parameter by type.</summary>
    public class TypeValuePair
    {
        public TypeValuePair(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        public Type Type { get; }

        public object Value { get; }
    }
}
