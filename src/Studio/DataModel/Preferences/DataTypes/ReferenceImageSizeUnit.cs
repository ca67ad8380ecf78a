/*
 * Names the units a reference image size may be given in.
 */
namespace Studio.DataModel.Preferences.DataTypes
{
    public enum ReferenceImageSizeUnit
    {
        Studs,
        Inches,
        Mms,
        Cms,
        Ldus,
    }
}
