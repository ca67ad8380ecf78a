/*
 * Holds two ordered lists of step types for starting build mode, for the studio and partner
 * setups. The property exposes the studio list.
 */
using System;

using Studio.Application.Signals;
using Studio.Startup.Initialization.Steps;

namespace Studio.Startup.Initialization
{
    public class DefaultBuildModeInitializationOrder
    {
        /// <summary>
        /// Both lists match except in the second-to-last slot: the studio list uses
        /// ShowWelcomeScreenOrOpenEmptyFileStep and the partner list uses OpenEmptyFileStep. Each
        /// list ends by firing BuildModeFullyLoadedSignal.
        /// </summary>
        private static readonly Type[] StudioStepInitializationOrder =
        {
            typeof(LogStartActionStep),
            typeof(InitializeBuildingPaletteStep),
            typeof(StartListeningForLauncherStep),
            typeof(ClearNGUISelectionStep),
            typeof(QueueRecoveredFilesStep),
            typeof(QueueFilesFromCommandLineArgumentsStep),
            typeof(OpenFilesFromQueueStep),
            typeof(ShowWelcomeScreenOrOpenEmptyFileStep),
            typeof(FireSignalStep<BuildModeFullyLoadedSignal>),
        };

        private static readonly Type[] PartnerStepInitializationOrder =
        {
            typeof(LogStartActionStep),
            typeof(InitializeBuildingPaletteStep),
            typeof(StartListeningForLauncherStep),
            typeof(ClearNGUISelectionStep),
            typeof(QueueRecoveredFilesStep),
            typeof(QueueFilesFromCommandLineArgumentsStep),
            typeof(OpenFilesFromQueueStep),
            typeof(OpenEmptyFileStep),
            typeof(FireSignalStep<BuildModeFullyLoadedSignal>),
        };

        /// <summary>
        /// Returns the shared array itself, so writing into it changes the order for all later
        /// readers.
        /// </summary>
        public static Type[] StepInitializationOrder => StudioStepInitializationOrder;
    }
}
