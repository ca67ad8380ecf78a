/*
 * Okay dialog with an added checkbox. It takes the checkbox's label and starting state from the
 * initialization data and reports the checkbox's state in the submitted result.
 */
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class OkayDialogWithCheckbox : OkayDialogBase<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox.SubmitData>, IOkayDialogWithCheckbox
    {
        [VisualElementReference]
        public Toggle Checkbox { get; private set; }
        
        public OkayDialogWithCheckbox(Studio.UI.IViewRoot viewRoot, IShadowRoot shadowRoot, IOkayDialogWithCheckbox.InitializationData data) : base(viewRoot, shadowRoot, data)
        {
        }
        
        protected override void SetupUI()
        {
            // The base setup runs first, so the title, content and okay button are set before the
            // checkbox.
            base.SetupUI();
            Checkbox.text = Data.CheckboxText;
            Checkbox.value = Data.IsChecked;
        }

        protected override IOkayDialogWithCheckbox.SubmitData GetSubmitData(bool isOkay)
        {
            // Reads the toggle at submit time, so any change the user made is reported.
            return new IOkayDialogWithCheckbox.SubmitData { IsOkay = isOkay, IsChecked = Checkbox.value };
        }
    }
}
