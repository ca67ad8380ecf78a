/*
 * Holds the set search choices as typed preferences: category filter, sort type and order, a
 * complete-set filter, and the search text. FiltersChanged serves listeners. SortOrder is the
 * gallery SortOrder through the using alias.
 */
using System;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Preferences
{
    public interface ILEGOSetSearchPreferences : IPreferences<LEGOSetSearchPreferencesData>
    {
        IPreference<string>           CategoryFilter { get; }
        IPreference<LEGOSetSortType>  SortType       { get; }
        IPreference<SortOrder>        SortOrder      { get; }
        IPreference<bool>             CompleteSetFilter  { get; }
        IPreference<string>           SearchText     { get; }

        event Action FiltersChanged;
    }
}
