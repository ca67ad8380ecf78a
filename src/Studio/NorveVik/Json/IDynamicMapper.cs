/*
 * Pairs a target type with a string-to-string dictionary of mapped properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace Studio.NorveVik.Json
{
	public interface IDynamicMapper
	{
		Type ForType { get; }
		Dictionary<string, string> MappedProperties { get; }
	}
}
