/*
 * Pooled event whose Value holds a Unity KeyCode; get it with GetPooled and return it with
 * Dispose.
 */
using UnityEngine;

namespace Studio.Presentation.Events
{
    public class NGUIKeyDownEvent : CustomEvent<NGUIKeyDownEvent, KeyCode>
    {
    }
}
