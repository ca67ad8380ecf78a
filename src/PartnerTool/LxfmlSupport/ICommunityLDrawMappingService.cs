using UnityEngine;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Maps part ids, decorations, materials and placements between LXFML designs and LDraw files.
    /// </summary>
    public interface ICommunityLDrawMappingService
    {
        string LxfmlToLDrawId(string lxfmlDesignId, string decoration = null);
        string LDrawIdToLxfml(string ldrawId, int? colorCode = null);
        Matrix4x4 GetLDrawToLxfmlTransformation(string ldrawId, int? colorCode = null);
        string GetLxfmlDecoration(string ldrawId, int? colorCode = null);
        string GetLxfmlMaterials(string ldrawId, int? colorCode = null);
    }
}
