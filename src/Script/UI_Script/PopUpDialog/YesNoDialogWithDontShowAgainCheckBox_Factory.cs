/*
 * Zenject placeholder factory that builds the dialog with a don't-show-again checkbox.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoDialogWithDontShowAgainCheckBox_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoDialogWithDontShowAgainCheckBox>
    {
    }
}
