/*
 * Tags studio features; members have no explicit values, so they count up from 0 to 8 in order.
 */
namespace Script.Supports
{
    public enum StudioFeatureTag
    {
        RotationGizmo,
        WelcomeScreen,
        ReferenceImage,
        FlexibleBrick,
        RotationTool,
        HomeScreen,
        ReferenceImages,
        FlexibleElement,
        PaletteSearch
    }
}
