/*
 * Plain single-button dialog whose result is a bool: true when Okay is clicked, false when it is
 * closed through the close button.
 */
using Studio.View.Overlay;
namespace Studio.View.Dialogs
{
    public class OkayDialog : OkayDialogBase<IOkayDialog.InitializationData, bool>, IOkayDialog
    {
        public OkayDialog(Studio.UI.IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, IOkayDialog.InitializationData data) : base(viewRoot, shadowRoot, data)
        {

        }

        protected override bool GetSubmitData(bool isOkay)
        {
            return isOkay;
        }
    }
}
