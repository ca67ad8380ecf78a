using UnityEngine;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Sizes and thresholds of the set suggestions.
    /// </summary>
    public interface ILEGOSetSuggestionServiceSettings
    {
        int WantedItemsToShow { get; }
        int CollectionItemsToShow { get; }
        int TotalItemsToShow { get; }
        float MinPartNotMissingRatio { get; }
    }
}
