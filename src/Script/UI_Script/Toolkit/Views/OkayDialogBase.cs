/*
 * Shared base for popup dialogs that have a single okay button. The constructor stores the
 * initialization data and fills the properties marked with VisualElementReference. Zenject then
 * calls SetupUI through its Inject attribute, which copies the texts into the view and hooks up
 * the okay button. After a view reload the references are looked up again and SetupUI runs again.
 * Both the okay button and the close button raise Submitted with a value built by the derived
 * class's GetSubmitData.
 */
using System;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IOkayDialogInitializationData
    {
        string Title { get; set; }
        string Content { get; set; }
        string OkayButtonText { get; set; }
    }
    public interface IOkayDialog<TSubmitData> : IView
    {
        event Action<TSubmitData> Submitted;
    }

    public abstract class OkayDialogBase<TData, TSubmit> : PopupView, IOkayDialog<TSubmit> where TData : struct, IOkayDialogInitializationData
    {
        public event Action<TSubmit> Submitted;

        protected TData Data { get; }
        
        [VisualElementReference]
        public Label ContentLabel { get; private set; }
        [VisualElementReference]
        public Button OkayButton { get; private set; }

        public OkayDialogBase(IViewRoot viewRoot, IShadowRoot shadowRoot, TData data)
            : base(viewRoot, shadowRoot)
        {
            Data = data;
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
        }

        [Inject]
        protected virtual void SetupUI()
        {
            TitleLabel.text = Data.Title;
            ContentLabel.text = Data.Content;
            // A null or empty button text keeps the label the view already has.
            if (!string.IsNullOrEmpty(Data.OkayButtonText))
            {
                OkayButton.text = Data.OkayButtonText;
            }
            OkayButton.clicked += OnClickOkay;
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            SetupUI();
        }

        private void OnClickOkay()
        {
            // Submitted is raised before Close, so handlers run while the dialog is still open.
            Submitted?.Invoke(GetSubmitData(true));
            Close();
        }

        protected override void OnClickClose()
        {
            Submitted?.Invoke(GetSubmitData(false));
            base.OnClickClose();
        }
        
        protected abstract TSubmit GetSubmitData(bool isOkay);
    }
}
