/*
 * Zenject placeholder factory that builds a YesNoDialog from initialization data.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoDialogStyle2_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoDialog>
    {
    }
}
