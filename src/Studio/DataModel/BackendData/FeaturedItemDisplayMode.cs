/*
 * Names the ways a featured item may be displayed.
 */
namespace Studio.DataModel.BackendData
{
    public enum FeaturedItemDisplayMode
    {
        FULL_MODAL,
        NPS_FORM,
        DESKTOP_ONLY,
        MOBILE_ONLY,
        DESKTOP_AND_MOBILE,
    }
}
