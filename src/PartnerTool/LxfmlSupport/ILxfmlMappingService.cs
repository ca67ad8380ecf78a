using System;
using PartnerTools.LxfmlReader.Runtime.DataModels;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Remembers, per file, which LXFML brick and part uuids the LDraw parts came from.
    /// </summary>
    public interface ILxfmlMappingService
    {
        void MapPartToBrick(LDrawFile file, LDrawPart part, LxfmlBrick brick);
        Guid? GetBrickMapping(LDrawFile file, string uid);
        Guid? GetPartMapping(LDrawFile file, string uid);
    }
}
