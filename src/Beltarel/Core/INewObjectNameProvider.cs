/*
 * Declares one method that turns a Unity object, reflected field and type into a string.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Beltarel.Core
{
    public interface INewObjectNameProvider
    {
        string GetNewObjectName(UnityEngine.Object editingObject, FieldInfo fieldInfo, Type objectType);
    }
}
