/*
 * Lists the optional features that are queried through feature flags. The first eighteen members
 * take the implicit values 0 to 17. Each alias shares its target's value, so comparing with an
 * alias equals comparing with its target. A switch can't list both names as cases, and ToString on
 * a shared value may print either name.
 */
namespace Studio.Application.Configuration
{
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
        PriviNexIntegration,

        // Names the code also uses for the features above.
        Mosaics = Mosaic,
        InstMaker = InstructionMaker,
        Instructions = InstructionMaker,
        RedData = RedDataParts,
        OfficialParts = OfficialBricksPalette,
        Contests = CommunityContests,
        BrickDesignContest = CommunityContests,
        /// <summary>
        /// NewPartDownloads aliases CheckForBrickUpdates, not NewPartsPalette.
        /// </summary>
        NewPartDownloads = CheckForBrickUpdates,
        Nps = NPSSurvey,
        SelectionSetsService = SelectionSets,
        SelectionSetPanel = SelectionSets,

        // Further features, numbered after the ones above so saved flag lists keep their meaning.
        Blx4Interop = PriviNexIntegration + 1,
        ColorPalette_NumericFilter,
        ColorPalette_ShowLDDColorCodes,
        Enterprise,
        FallbackPartResolutionMode,
        InstructionMakerTest,
        NewPartsUpdate,
        OfficialColorChange,
        OfficialMirroringDefinitions,
        PartnerTool,
        PartnerToolOverhaul,
        PriviNexExport,
        SAI,
        StudioPartPackages,
        USE_OFFICIAL_PALETTE_COLOR_NAMES,
        UseOfficialBrickDefinitions
    }
}
