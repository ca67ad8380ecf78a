using System;
using System.Collections.Generic;
using Studio.NorveVik.Json;

namespace Studio.NorveVik.Models.Mappings
{
    /// <summary>
    /// Maps the property names of T to the JSON names the server uses. Every non-abstract mapper
    /// is found by <see cref="DynamicMappingResolver"/> and needs a parameterless constructor.
    /// </summary>
    public abstract class BaseMapper<T> : IDynamicMapper
    {
        public virtual Type ForType => typeof(T);

        /// <summary>
        /// A new dictionary on each read, so derived mappers can add to the base map.
        /// </summary>
        public abstract Dictionary<string, string> MappedProperties { get; }
    }
}
