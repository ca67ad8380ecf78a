using System.Collections.Generic;
using System.Xml;
using Studio.DataModel.Export;
using Studio.DataModel.Info;

namespace SolsaRio
{
    /// <summary>
    /// Writes an LDraw file as an LXFML document of one LXFML version.
    /// </summary>
    public interface ILDrawConverter
    {
        LXFMLVersion LXFMLVersion { get; }

        /// <summary>
        /// Null when the document could not be written.
        /// </summary>
        XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name);

        /// <summary>
        /// The parts the last conversion could not map, by reason.
        /// </summary>
        void GetMissingPartsInfoFromLastConversion(out List<PartInfo> nonExistingPartInfoList, out List<PartInfo> missingPartInfoList, out List<PartInfo> missingAssemblyInfoList, out List<PartInfo> missingDecorationsInfoList, out List<PartInfo> missingStickersInfoList);
    }
}
