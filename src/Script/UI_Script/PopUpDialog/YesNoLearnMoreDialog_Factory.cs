/*
 * Zenject placeholder factory that builds a YesNoLearnMoreDialog from initialization data.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoLearnMoreDialog_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoLearnMoreDialog>
    {
    }
}
