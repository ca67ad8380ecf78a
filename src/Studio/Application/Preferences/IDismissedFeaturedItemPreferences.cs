/*
 * Tracks dismissed featured items by name. Dismiss marks an item, and ItemDismissed carries a
 * name.
 */
using Studio.DataModel.Preferences.Data;
using System;

namespace Studio.Application.Preferences
{
    public interface IDismissedFeaturedItemPreferences
    {
        bool IsDismissed(string itemName);
        void Dismiss(string itemName);
        event Action<string> ItemDismissed;
    }
}
