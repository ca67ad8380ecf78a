/*
 * Declares a feedback prompt that raises Confirmed with an int or raises Dismissed, and carries
 * texts both for the prompt and for a confirmation shown afterwards.
 */
using System;
using Studio.UI;
using UnityEngine;
using Zenject;

namespace Studio.View.Dialogs
{
    public interface IFeedbackNotificationView : IView, IDataViewComponent<IFeedbackNotificationView.InitializationData>
    {
        /// <summary>
        /// Settable on the view as well as passed in InitializationData, so the confirmation image
        /// can be assigned after the view is created.
        /// </summary>
        Texture2D ConfirmationImage { get; set; }
        
        event Action<int> Confirmed;
        event Action Dismissed;

        public struct InitializationData
        {
            public string Title { get; set; }
            public string Prompt { get; set; }
            public string ConfirmText { get; set; }
            public string DismissText { get; set; }
            public string ConfirmationTitle { get; set; }
            public string ConfirmationText { get; set; }
            /// <summary>
            /// A separate flag; the struct does not derive it from whether ConfirmationImage is
            /// null.
            /// </summary>
            public bool HasConfirmationImage { get; set; }
            public Texture2D ConfirmationImage { get; set; }
        }

        public class Factory : PlaceholderFactory<InitializationData, IFeedbackNotificationView> { }
    }
}
