using System;
using System.Reflection;

namespace Beltarel.Core
{
    /// <summary>
    /// Put on a field to decide the name editor tooling gives a new asset created for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public abstract class NewObjectNameAttribute : Attribute, INewObjectNameProvider
    {
        public abstract string GetNewObjectName(UnityEngine.Object editingObject, FieldInfo fieldInfo, Type objectType);
    }
}
