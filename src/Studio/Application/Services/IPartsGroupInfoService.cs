/*
 * Picks a representative part's info for an LDraw part name.
 */
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    public interface IPartsGroupInfoService
    {
        PartInfo GetRepresentativePartInfoFromLdrawPartName(string ldrawPartName);
    }
}
