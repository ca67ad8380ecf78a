namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Basic interface representing a single preference.
    /// </summary>
    public interface IPreference<T>
    {
        /// <summary>
        /// The callback to use for listening to changes before
        ///  they happen, and rejecting changes.
        /// <seealso cref="ChangingCallback"/>
        /// </summary>
        event ChangingCallback ValueChanging;
        /// <summary>
        /// The callback to use for listening to changes to this
        /// preference.
        /// <seealso cref="ChangedCallback"/>
        /// </summary>
        event ChangedCallback ValueChanged;
        
        /// <summary>
        /// The default value of this preference.
        /// </summary>
        T DefaultValue { get; }
        
        /// <summary>
        /// The current value of this preference.
        /// </summary>
        T Value { get; set; }

        /// <summary>
        /// Sets the current value, without firing any events.
        /// </summary>
        /// <param name="value"> The value to set. </param>
        void SetValueWithoutNotify(T value);

        /// <summary>
        /// Callback for when a preference is about to change.
        /// The callback may modify the new value to be saved.
        /// The callback may also throw a <see cref="PreferenceValueException"/>
        /// to cancel the change.
        /// <seealso cref="PreferenceValueException"/>
        /// </summary>
        /// <param name="oldValue"> The previous value. </param>
        /// <param name="newValue">
        /// The new value that is about to be saved.
        /// To change this, use the "ref newValue" keyword.
        /// </param>
        public delegate void ChangingCallback(T oldValue, ref T newValue);
        
        /// <summary>
        /// Callback for when a preference has been changed.
        /// </summary>
        /// <param name="oldValue"> The previous value. </param>
        /// <param name="newValue"> The value that is now being saved. </param>
        public delegate void ChangedCallback(T oldValue, T newValue);
    }
}
