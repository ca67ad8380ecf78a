/*
 * Builds a contract resolver that renames JSON properties from a table gathered by reflection.
 * GetMappingResolver finds each concrete class implementing IDynamicMapper in the assembly that
 * declares WebRequest, creates it and records its target type and member-to-JSON-name table.
 * CreateProperty then applies that table whenever a serializer using this resolver builds a
 * property contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik.Json
{
    /// <summary>
    /// Gets the base resolver using DynamicMapper to relate type names to aliases
    /// </summary>
    public class DynamicMappingResolver : DefaultContractResolver
    {
        private readonly Dictionary<Type, Dictionary<string, string>> _memberNameToJsonNameMap;

        public static DynamicMappingResolver GetMappingResolver()
        {
            try
            {
                var declaringAssembly = typeof(WebRequest).Assembly;
                var mapperType = typeof(IDynamicMapper);
                // Activator.CreateInstance needs a parameterless constructor. A mapper without one
                // throws, and the outer catch then returns null instead of a resolver.
                var dynamicMapperTypes = declaringAssembly.GetTypes().Where(t => mapperType.IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
                var mappedPropertiesByType = new Dictionary<Type, Dictionary<string, string>>();
                
                foreach (var type in dynamicMapperTypes)
                {
                    if (Activator.CreateInstance(type) is IDynamicMapper mapper)
                    {
                        try
                        {
                            // Because this assigns by indexer, a later mapper for the same type
                            // replaces an earlier one. An error while reading this mapper is
                            // logged, and only this mapper is skipped.
                            mappedPropertiesByType[mapper.ForType] = mapper.MappedProperties;
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }

                return new DynamicMappingResolver(mappedPropertiesByType);
            }
            catch
            {
                // Any failure outside the per-mapper catch gives the caller null, and so no
                // renaming at all.
                return null;
            }
        }

        private DynamicMappingResolver(Dictionary<Type, Dictionary<string, string>> memberNameToJsonNameMap)
        {
            _memberNameToJsonNameMap = memberNameToJsonNameMap;
        }

        
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);
            // The lookup is keyed by DeclaringType, so a property declared in a base class is
            // renamed only by a table for that base class. For example, a table for T mapping Name
            // to n makes T.Name serialize as n.
            if (member.DeclaringType != null && _memberNameToJsonNameMap.TryGetValue(member.DeclaringType, out var d) && d.TryGetValue(member.Name, out var value))
            {
                prop.PropertyName = value;
            }
            return prop;
        }
    }
}
