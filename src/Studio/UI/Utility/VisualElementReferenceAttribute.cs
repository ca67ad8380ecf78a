using System;
using JetBrains.Annotations;

namespace Studio.UI.Utility
{
    /// <summary>
    /// Marks a property (or, written [field: ...], an auto-property's backing field) that is set by
    /// reflection in GetVisualElementReferences.
    /// </summary>
    [MeansImplicitUse(ImplicitUseKindFlags.Assign)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class VisualElementReferenceAttribute : Attribute
    {
        /// <summary>
        /// Names searched one within another; empty means the property's own name is used.
        /// </summary>
        public string[] ElementPath { get; }

        public VisualElementReferenceAttribute(params string[] elementPath)
        {
            ElementPath = elementPath;
        }
    }
}
