/*
 * Converts one text field of a legacy separated value into a typed value and stores it in
 * preference data through a setter supplied by the caller. The abstract base calls TryParse and
 * invokes the setter only when parsing succeeds. A failed parse therefore leaves the data
 * untouched and returns false. The subclasses differ only in how they parse. IgnoreMigrator
 * reports success without touching the data.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.Migration
{
    public abstract class StringToValueMigrator<TData, TValue> : IStringValueMigrator<TData>
    {
        private readonly SetValueDelegate<TData, TValue> _setter;
        
        protected StringToValueMigrator(SetValueDelegate<TData, TValue> setter)
        {
            _setter = setter;
        }

        protected abstract bool TryParse(string str, out TValue value);
        
        public bool Migrate(ref TData data, string stringValue)
        {
            // Example: StringToIntMigrator given "abc" fails int.TryParse, so it returns false and
            // the setter is never called.
            if(!TryParse(stringValue, out TValue value))
                return false;   // Conversion failed
            
            // The data is passed by ref, so the setter's change reaches the caller's copy even
            // when TData is a struct.
            _setter(ref data, value);
            return true;
        }
    }
    
    public class StringToIntMigrator<TData> : StringToValueMigrator<TData, int>
    {
        public StringToIntMigrator(SetValueDelegate<TData, int> setter) : base(setter) { }

        protected override bool TryParse(string str, out int value) => int.TryParse(str, out value);
    }
    
    public class StringToFloatMigrator<TData> : StringToValueMigrator<TData, float>
    {
        public StringToFloatMigrator(SetValueDelegate<TData, float> setter) : base(setter) { }
        /// <summary>
        /// float.TryParse here uses the current culture's number format.
        /// </summary>
        protected override bool TryParse(string str, out float value) => float.TryParse(str, out value);
    }
    
    public class StringToBoolMigrator<TData> : StringToValueMigrator<TData, bool>
    {
        public StringToBoolMigrator(SetValueDelegate<TData, bool> setter) : base(setter) { }
        protected override bool TryParse(string str, out bool value) => bool.TryParse(str, out value);
    }
    
    public class StringNoopMigrator<TData> : StringToValueMigrator<TData, string>
    {
        public StringNoopMigrator(SetValueDelegate<TData, string> setter) : base(setter) { }
        /// <summary>
        /// Any string, including an empty one, passes through unchanged and always counts as a
        /// success.
        /// </summary>
        protected override bool TryParse(string str, out string value) { value = str; return true;}
    }
    
    public class StringToColorMigrator<TData> : StringToValueMigrator<TData, Color>
    {
        public StringToColorMigrator(SetValueDelegate<TData, Color> setter) : base(setter) { }
        /// <summary>
        /// Expects exactly four colon-separated floats in r:g:b:a order, e.g. "1:0:0:1" for opaque
        /// red.
        /// </summary>
        protected override bool TryParse(string str, out Color value) => PreferenceUtility.TryParseStringToColor(str, out value);
    }
    
    public class StringToEnumMigrator<TData, TValue> : StringToValueMigrator<TData, TValue> where TValue : struct
    {
        public StringToEnumMigrator(SetValueDelegate<TData, TValue> setter) : base(setter) { }
        /// <summary>
        /// This Enum.TryParse overload matches member names case-sensitively and also accepts
        /// numeric strings.
        /// </summary>
        protected override bool TryParse(string str, out TValue value) => System.Enum.TryParse(str, out value);
    }
    
    /// <summary>
    /// Used for cases when we want to ignore old prefs but don't want process to complain about missing/incomplete migration
    /// </summary>
    public class IgnoreMigrator<TData> : IStringValueMigrator<TData>
    {
        private static IgnoreMigrator<TData> _instance;
        /// <summary>
        /// Creates one shared instance per closed TData type on first access and reuses it
        /// afterwards.
        /// </summary>
        public static IgnoreMigrator<TData> Instance => _instance ??= new IgnoreMigrator<TData>();
        public bool Migrate(ref TData data, string stringValue) => true;
    }
}
