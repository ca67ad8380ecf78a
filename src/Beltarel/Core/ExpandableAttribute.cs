using System;
using UnityEngine;

namespace Beltarel.Core
{
    /// <summary>
    /// Marks a field that references an asset (usually a ScriptableObject) so editor tooling shows
    /// the referenced asset inline and can find or create one. The asset must match the type
    /// filter: it has to implement every one of InterfaceTypes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ExpandableAttribute : PropertyAttribute
    {
        /// <summary>Whether a matching asset is also looked up in the fields of other assets.</summary>
        public bool IncludeFieldSearch { get; }

        /// <summary>Asset folder searched for a matching asset, and where a new one is saved; null for anywhere.</summary>
        public string Directory { get; }

        /// <summary>Whether a new asset is created in Directory when none matches.</summary>
        public bool CreateIfMissing { get; }

        /// <summary>Whether assets of types derived from a matching type count as matching.</summary>
        public bool IncludeSubTypes { get; }

        /// <summary>The types the referenced asset must implement.</summary>
        public Type[] InterfaceTypes { get; }

        public ExpandableAttribute(bool includeFieldSearch = true, string directory = null, bool createIfMissing = false,
            bool includeSubTypes = true, params Type[] interfaceTypes)
        {
            IncludeFieldSearch = includeFieldSearch;
            Directory = directory;
            CreateIfMissing = createIfMissing;
            IncludeSubTypes = includeSubTypes;
            InterfaceTypes = interfaceTypes ?? Type.EmptyTypes;
        }

        public ExpandableAttribute(Type type1)
            : this(interfaceTypes: new[] { type1 })
        {
        }
    }
}
