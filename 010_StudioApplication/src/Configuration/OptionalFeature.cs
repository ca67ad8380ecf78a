namespace Studio.Application.Configuration
{
    /// <summary>
    /// Features that can be switched on or off through IFeatureFlags.
    /// </summary>
    public enum OptionalFeature
    {
        Mosaic,
        InstructionMaker,
        RedDataParts,
        OfficialBricksPalette,
        CommunityContests,
        NewPartsPalette,
        CheckForBrickUpdates,
        LXFML90Lite,
        OfficialColors,
        ColorSearchByID,
        DebugInfoWindow,
        CompatibleBricksFinder,
        UpdatesEnabled,
        StepList,
        ModelOutliner,
        SelectionSets,
        NPSSurvey,
        PriviNexIntegration
    }
}
