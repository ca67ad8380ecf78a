/*
 * Holds two fixed, ordered lists of app startup step types, one for the studio setup and one for
 * the partner setup. The public property exposes only the studio list.
 */
using System;


using Studio.Application.Signals;
using Studio.Startup.Initialization.Steps;

namespace Studio.Startup.Initialization
{
    public static class DefaultAppInitializationOrder
    {
        /// <summary>
        /// In the studio order the first entry fires ApplicationStartSignal and the last entry
        /// loads the build-mode scene. Patch info, notifications and backend API status are loaded
        /// before the popup, notification and update-prompt steps.
        /// </summary>
        private static readonly Type[] StudioStepInitializationOrder =
        {
            typeof(FireSignalStep<ApplicationStartSignal>),
            typeof(LoadPatchInfoStep),
            typeof(LoadCriticalNotificationsStep),
            typeof(LoadBackendAPIStatusStep),
            typeof(CheckUnityAnalyticsConsentStep),
            typeof(ApplyPatcherUpdateStep),
            typeof(CheckAndShowAPIStatusPopupStep),
            typeof(ShowCriticalNotificationsStep),
            typeof(PromptForApplicationUpdateStep),
            typeof(CheckAndUpdateReplaceInfoStep),
            typeof(CheckAndDownloadNewPartsUpdateStep),
            typeof(CheckAndUpdateContestPalettesStep),
            typeof(RemoveOutdatedPartUpdatesStep),
            typeof(LoadAvailableBricksInfoStep),
            typeof(RefreshPhysicsDatabaseStep),
            typeof(InitializePartRevisionInfoServiceStep),
            typeof(SetSuggestedQualityLevelOnFirstRunStep),
            typeof(LoadBuildModeSceneStep)
        };

        /// <summary>
        /// The partner order starts with PartnerConfigSetupStep. It has no signal, patching,
        /// notification or update-prompt steps, and adds two steps that update and load the
        /// official bricks palette. It ends with the same scene-loading step as the studio order.
        /// </summary>
        private static readonly Type[] PartnerStepInitializationOrder =
        {
            typeof(PartnerConfigSetupStep),
            typeof(LoadBackendAPIStatusStep),
            typeof(CheckUnityAnalyticsConsentStep),
            typeof(RemoveOutdatedPartUpdatesStep),
            typeof(UpdateOfficialBricksPaletteStep),
            typeof(LoadOfficialBricksPaletteStep),
            typeof(LoadAvailableBricksInfoStep),
            typeof(RefreshPhysicsDatabaseStep),
            typeof(InitializePartRevisionInfoServiceStep),
            typeof(SetSuggestedQualityLevelOnFirstRunStep),
            typeof(LoadBuildModeSceneStep),
        };

        /// <summary>
        /// Returns the static array itself, not a copy, so a caller that writes into it changes the
        /// order for every later reader.
        /// </summary>
        public static Type[] StepInitializationOrder => StudioStepInitializationOrder;
    }
}
