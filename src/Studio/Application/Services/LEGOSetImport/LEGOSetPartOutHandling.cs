namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// How a kind of inventory entry (minifig, sub-set, missing part, sprue) is treated when a set
    /// inventory is flattened into parts.
    /// </summary>
    public enum LEGOSetPartOutHandling
    {
        /// <summary>The entry is kept as one item.</summary>
        Include = 0,

        /// <summary>The entry is left out.</summary>
        Exclude,

        /// <summary>The entry is replaced by its sub-items, recursively.</summary>
        Decompose,

        /// <summary>No special handling: the entry is kept as one item.</summary>
        Ignore = Include,

        /// <summary>The entry is split into its pieces, recursively.</summary>
        PartOutRecursively = Decompose,
    }
}
