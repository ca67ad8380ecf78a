/*
 * Names the two modes an update may run in: Popup or Silent.
 */
namespace Studio.DataModel.Info
{
    public enum UpdateModeT
    {
        Popup,
        Silent,
    }
}
