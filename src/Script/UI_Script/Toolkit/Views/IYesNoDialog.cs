/*
 * Declares a yes/no dialog view, the data it is built from, and a Zenject factory that creates it
 * from that data.
 */
using System;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IYesNoDialog: IView
    {
        public struct InitializationData
        {
            public string Title { get; set; }
            public string Content { get; set; }
            public string YesButtonText { get; set; }
            public string NoButtonText { get; set; }

            /// <summary>
            /// Compares all four strings by value; GetHashCode combines the same fields, so equal
            /// data always gives equal hashes.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Title == other.Title && Content == other.Content && YesButtonText == other.YesButtonText && NoButtonText == other.NoButtonText;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Title, Content, YesButtonText, NoButtonText);
            }
        }
        
        /// <summary>
        /// In YesNoDialog, true means yes, while both the no button and the close button give
        /// false.
        /// </summary>
        public event Action<bool> Submitted;

        public class Factory : PlaceholderFactory<InitializationData, IYesNoDialog> {}
    }
}
