/*
 * Holds sculpture import settings: result size, skin and base thickness, brick merging, layer
 * color filling, an integer up direction, and whether to generate steps and a submodel.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    public interface ISculptureImportPreferences : IPreferences<SculptureImportPreferencesData>
    {
        IPreference<int> ResultSize { get; }
        IPreference<int> SkinThickness { get; }
        IPreference<int> BaseThickness { get; }
        IPreference<bool> MergeBricks { get; }
        IPreference<bool> FillColorsForLayers { get; }
        IPreference<int> UpDirection { get; }
        /// <summary>
        /// Ten flags, one per brick footprint from 1x2 to 2x8. Footprints such as 1x1, 1x5 and 2x5
        /// have no flag.
        /// </summary>
        IPreference<bool> Use1x2 { get; }
        IPreference<bool> Use1x3 { get; }
        IPreference<bool> Use1x4 { get; }
        IPreference<bool> Use1x6 { get; }
        IPreference<bool> Use1x8 { get; }
        IPreference<bool> Use2x2 { get; }
        IPreference<bool> Use2x3 { get; }
        IPreference<bool> Use2x4 { get; }
        IPreference<bool> Use2x6 { get; }
        IPreference<bool> Use2x8 { get; }
        IPreference<bool> GenerateSteps { get; }
        IPreference<bool> GenerateSubModel { get; }
    }
}
