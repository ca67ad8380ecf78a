/*
 * Declares the okay dialog variant that has a checkbox: the data it is built from, the result it
 * submits, and the Zenject factory that creates it from that data.
 */
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IOkayDialogWithCheckbox : IOkayDialog<IOkayDialogWithCheckbox.SubmitData>
    {
        public struct InitializationData : IOkayDialogInitializationData
        {
            public string Title { get; set; }
            public string Content { get; set; }
            public bool IsChecked { get; set; }
            public string CheckboxText { get; set; }
            public string OkayButtonText { get; set; }
        }

        public struct SubmitData
        {
            public bool IsOkay { get; set; }
            /// <summary>
            /// State of the checkbox at the moment the dialog was confirmed or closed.
            /// </summary>
            public bool IsChecked { get; set; }
        }

        public class Factory : PlaceholderFactory<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox>
        {
        }
    }
}
