/*
 * Names the color slots the interface looks up: step highlighting, parts of the availability bar,
 * section states, instruction backgrounds and warnings. The enum holds no color values itself.
 */
namespace Studio.DataModel.Info
{
    public enum AppColor
    {
        StepHighlighting,
        StepHighlighting_NewPart,
        Orange1,
        Yellow0,
        Red0,
        AvailabilityBar,
        AvailabilityBarShadow,
        AvailabilityText,
        AvailabilityBackground,
        AvailabilityAvailableText,
        AvailabilityUnavailableText,
        FallbackColor,
        BuildsSectionSelected,
        BuildsSectionHover,
        PartsSectionActive,
        PartsSectionInactive,
        PartsSectionHover,
        InstructionsBackground,
        InstructionsBackgroundOverlay,
        Warning,
        PreferenceSelected,
    }
}
