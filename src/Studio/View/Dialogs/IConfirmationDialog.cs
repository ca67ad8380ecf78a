/*
 * Declares a confirmation dialog that a Zenject factory builds from a title, content and two
 * button texts, and that reports the user's choice through Submitted as a bool.
 */
using System;
using Zenject;
using Studio.UI;

namespace Studio.View.Dialogs
{
	public interface IConfirmationDialog : IView
	{
		event Action<bool> Submitted;
		
		public struct InitializationData
		{
			public string Title { get; set; }
			public string Content { get; set; }
			public string ConfirmButtonText { get; set; }
			public string CancelButtonText { get; set; }
			
			private bool Equals(InitializationData other)
			{
				return Title == other.Title && Content == other.Content
					&& ConfirmButtonText == other.ConfirmButtonText && CancelButtonText == other.CancelButtonText;
			}

			public override bool Equals(object obj)
			{
				return obj is InitializationData other && Equals(other);
			}

			public override int GetHashCode()
			{
				// Hashes only Title and Content; values that are equal under the four-field
				// comparison share these two, so the hash stays consistent with Equals.
				return HashCode.Combine(Title, Content);
			}
		}
		
		public class Factory : PlaceholderFactory<InitializationData, IConfirmationDialog> { }
	}
}
