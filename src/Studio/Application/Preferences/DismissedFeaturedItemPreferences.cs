/*
 * Keeps a set of dismissed featured-item names and raises ItemDismissed whenever a name becomes
 * dismissed, either through Dismiss or through loading new Data. Unlike the ScriptableObject-based
 * preference groups, this is a plain class whose Data is a bare string array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public class DismissedFeaturedItemPreferences : IDismissedFeaturedItemPreferences, IPreferences<string[]>
    {
        HashSet<string> _dismissedItems = new();

        public string[] Data
        {
            get => _dismissedItems.ToArray();
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // When both the incoming array and the current set are empty, it returns early and
                // the set is not replaced.
                if (value.Length == 0 && _dismissedItems.Count == 0) return;

                // notify about items newly dismissed by the data set
                var originalItems = _dismissedItems;
                // The set is replaced rather than changed in place, so originalItems still holds
                // the old contents for comparison. Only names missing from the old set raise the
                // event, and names dropped by the new data raise nothing.
                _dismissedItems = new HashSet<string>(value);

                foreach (string itemName in _dismissedItems)
                {
                    if (!originalItems.Contains(itemName))
                    {
                        ItemDismissed?.Invoke(itemName);
                    }
                }
            }
        }

        public string[] DefaultData => Array.Empty<string>();

        public string Key => "Script.Preference.DismissedFeaturedItemPreferences";

        public event Action<string> ItemDismissed;

        public bool IsDismissed(string itemName)
        {
            return _dismissedItems.Contains(itemName);
        }

        /// <summary>
        /// The result of Add is ignored, so the event fires even when the name was already
        /// dismissed.
        /// </summary>
        public void Dismiss(string itemName)
        {
            _dismissedItems.Add(itemName);
            ItemDismissed?.Invoke(itemName);
        }
    }
}
