/*
 * Popup overlay whose only content is a task label: the constructor binds TaskLabel from the
 * popup's element and sets its first text, and LabelText reads and writes that label directly.
 */
using Studio.UI;
using Studio.UI.Utility;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class LoadingOverlayView : PopupView, ILoadingOverlayView
    {
        [VisualElementReference]
        public Label TaskLabel { get; private set; }

        public string LabelText
        {
            get => TaskLabel.text;
            set => TaskLabel.text = value;
        }

        public LoadingOverlayView(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, string text) : base(viewRoot, shadowRoot)
        {
            this.GetVisualElementReferences(VisualElement);
            LabelText = text;
        }
    }
}
