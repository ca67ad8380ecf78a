/*
 * Declares a loader that can report whether its parts are updated and can load them.
 */
namespace PartnerTool.RedData
{
    public interface IRedDataPartsLoader
    {
        bool IsRedDataPartsUpdated();
        void LoadRedDataParts();
    }
}
