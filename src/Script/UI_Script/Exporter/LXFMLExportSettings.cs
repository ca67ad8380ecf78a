/*
 * Holds LXFML export options, at present just the format version to write.
 */
using Studio.DataModel.Export;

namespace Script.UI_Script.Exporter
{
    public struct LXFMLExportSettings
    {
        public LXFMLVersion Version { get; set; }
    }
}
