/*
 * Names a newly created object after the simple name of its type, e.g. "BoolPreference" with no
 * namespace.
 */
using System.Reflection;
using Beltarel.Core;
using UnityEngine;

namespace Studio.PreferencesFramework
{
    public class NameFromAssetTypeAttribute : NewObjectNameAttribute
    {
        public override string GetNewObjectName(Object editingObject, FieldInfo fieldInfo, System.Type objectType)
        {
            return objectType.Name;
        }
    }
}
