/*
 * Thrown from a ValueChanging handler to veto a change; PreferenceBase catches it and keeps the
 * old value.
 */
using System;

namespace Studio.PreferencesFramework
{
    public class PreferenceValueException : Exception
    {
        
    }
}
