/*
 * Declares a popup for critical notifications, with web content for the body, an observable
 * dismiss toggle and events for the learn-more link and the confirm and update buttons. It is
 * configured through InitializationData, whose flags decide whether the image, dismiss toggle and
 * update button show and whether more notifications follow. Unlike the dialogs whose factories
 * take InitializationData, its factory takes no parameters.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Studio.View.Dialogs
{
    public interface ICriticalNotificationPopupView : IView, IDataViewComponent<ICriticalNotificationPopupView.InitializationData>
    {
        IWebContentViewComponent ContentView { get; }
        /// <summary>
        /// The dismiss toggle is exposed as an observable value rather than as an event like the
        /// button actions below.
        /// </summary>
        IObservableValue<bool> DismissValue { get; }
        event Action LearnMoreLinkClicked;
        event Action ConfirmButtonClicked;
        event Action UpdateButtonClicked;

        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Title { get; set; }
            public Texture2D Image { get; set; }
            public bool HasImage { get; set; }
            public string LearnMoreText { get; set; }
            public bool ShowDismissToggle { get; set; }
            public string DismissText { get; set; }
            public string ConfirmText { get; set; }
            public bool ShowUpdateButton { get; set; }
            public string UpdateText { get; set; }
            public bool HasMoreNotifications { get; set; }

            /// <summary>
            /// Compares all ten properties; Image goes through static object.Equals, so two null
            /// images match and a null image never matches a set one.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Title == other.Title && Equals(Image, other.Image) && HasImage == other.HasImage &&
                       LearnMoreText == other.LearnMoreText && ShowDismissToggle == other.ShowDismissToggle &&
                       DismissText == other.DismissText && ConfirmText == other.ConfirmText &&
                       ShowUpdateButton == other.ShowUpdateButton && UpdateText == other.UpdateText && HasMoreNotifications == other.HasMoreNotifications;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            /// <summary>
            /// Uses the HashCode builder because ten fields exceed the eight-argument limit of
            /// HashCode.Combine; the fields are the same ones Equals compares.
            /// </summary>
            public override int GetHashCode()
            {
                HashCode hashCode = new HashCode();
                hashCode.Add(Title);
                hashCode.Add(Image);
                hashCode.Add(HasImage);
                hashCode.Add(LearnMoreText);
                hashCode.Add(ShowDismissToggle);
                hashCode.Add(DismissText);
                hashCode.Add(ConfirmText);
                hashCode.Add(ShowUpdateButton);
                hashCode.Add(UpdateText);
                hashCode.Add(HasMoreNotifications);
                return hashCode.ToHashCode();
            }
        }

        public class Factory : PlaceholderFactory<ICriticalNotificationPopupView> { }
    }
}
