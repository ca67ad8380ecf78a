/*
 * Plain settable values of the sculpture import options: result size, skin and base thickness, and
 * an up direction held as an int. Flags cover merging bricks, coloring layers, each allowed brick
 * size from 1x2 to 2x8, and whether steps and a submodel are generated.
 */
namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of SculptureImportPreferences, saved as one JSON text.
    /// </summary>
    public class SculptureImportPreferencesData
    {
        public int ResultSize { get; set; }
        public int SkinThickness { get; set; }
        public int BaseThickness { get; set; }
        public bool MergeBricks { get; set; }
        public bool FillColorsForLayers { get; set; }
        public int UpDirection { get; set; }
        public bool Use1x2 { get; set; }
        public bool Use1x3 { get; set; }
        public bool Use1x4 { get; set; }
        public bool Use1x6 { get; set; }
        public bool Use1x8 { get; set; }
        public bool Use2x2 { get; set; }
        public bool Use2x3 { get; set; }
        public bool Use2x4 { get; set; }
        public bool Use2x6 { get; set; }
        public bool Use2x8 { get; set; }
        public bool GenerateSteps { get; set; }
        public bool GenerateSubModel { get; set; }
    }
}
