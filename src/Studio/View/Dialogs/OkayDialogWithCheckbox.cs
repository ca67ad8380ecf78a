/*
 * Okay dialog with a checkbox: SetupUI fills the toggle from the initialization data, and every
 * result, Okay or close, carries the confirm flag plus the toggle's current value.
 */
using Studio.UI;
using Studio.UI.Utility;
using Studio.View.Overlay;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class OkayDialogWithCheckbox : OkayDialogBase<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox.SubmitData>, IOkayDialogWithCheckbox
    {
        [VisualElementReference]
        public Toggle Checkbox { get; private set; }

        public OkayDialogWithCheckbox(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, IOkayDialogWithCheckbox.InitializationData data) : base(viewRoot, shadowRoot, data)
        {

        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Checkbox.text = Data.CheckboxText;
            Checkbox.value = Data.IsChecked;
        }

        /// <summary>
        /// Checkbox.value is read at submit time, so the result reflects the user's last change
        /// rather than Data.IsChecked.
        /// </summary>
        protected override IOkayDialogWithCheckbox.SubmitData GetSubmitData(bool isOkay)
        {
            return new IOkayDialogWithCheckbox.SubmitData
            {
                IsOkay = isOkay,
                IsChecked = Checkbox.value,
            };
        }
    }
}
