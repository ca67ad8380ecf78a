/*
 * Declares the single-button okay dialog as the bool form of IOkayDialog, created by a Zenject
 * factory from a title, content and button text.
 */
using System;
using Studio.UI;

namespace Studio.View.Dialogs
{
	public interface IOkayDialog : IOkayDialog<bool>, IView
	{
		public struct InitializationData : IOkayDialogInitializationData
		{
			public string Title { get; set; }
			public string Content { get; set; }
			public string OkayButtonText { get; set; }

			/// <summary>
			/// Equality and the hash both cover all three strings, so identical texts give equal
			/// values with the same hash.
			/// </summary>
			public bool Equals(InitializationData other)
			{
				return Title == other.Title && Content == other.Content && OkayButtonText == other.OkayButtonText;
			}

			public override bool Equals(object obj)
			{
				return obj is InitializationData other && Equals(other);
			}

			public override int GetHashCode()
			{
				return HashCode.Combine(Title, Content, OkayButtonText);
			}
		}
		
		public class Factory : Zenject.PlaceholderFactory<InitializationData, IOkayDialog> { }
	}
}
