/*
 * Bundles the inputs of one Collada export, namely where the file is written, which LDraw model is
 * exported and the loaded mesh information, together with three output switches.
 */
using Newtonsoft.Json.Linq;
using Services.LDraw;

namespace Script.UI_Script.Exporter
{
    public struct ColladaExportJobConfiguration
    {
        public readonly string OutputFilePath;
        public readonly LDrawFile LDrawFile;
        public readonly JObject LoadedColladaMeshInfo;

        /// <summary>
        /// All three switches are set only through the constructor and default to true when not
        /// passed.
        /// </summary>
        public readonly bool IsClockwise;
        public readonly bool IsRightHanded;
        public readonly bool ShowLogoOnStud;

        /// <summary>
        /// Every field is readonly, so a configuration cannot change after it is built; to alter a
        /// setting, construct a new value.
        /// </summary>
        public ColladaExportJobConfiguration(string outputFilePath, LDrawFile lDrawFile, JObject loadedColladaMeshInfo, bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud = true)
        {
            OutputFilePath = outputFilePath;
            LDrawFile = lDrawFile;
            LoadedColladaMeshInfo = loadedColladaMeshInfo;
            IsClockwise = isClockwise;
            IsRightHanded = isRightHanded;
            ShowLogoOnStud = showLogoOnStud;
        }
    }
}
