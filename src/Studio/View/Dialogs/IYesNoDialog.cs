/*
 * Okay dialog with a bool result for a two-button choice. Its setup data holds the title, the
 * content and both button labels, and a Zenject factory builds the dialog from that data.
 */
using System;

using Cysharp.Threading.Tasks;

using Studio.UI;
using Studio.UI.Components;

using Zenject;

namespace Studio.View.Dialogs
{
  public interface IYesNoDialog : IOkayDialog<bool>
  {
    public struct InitializationData
    {
      public string Title { get; set; }
      public string Content { get; set; }
      public string YesButtonText { get; set; }
      public string NoButtonText { get; set; }

      /// <summary>
      /// Equal when all four strings match by content. GetHashCode combines the same four, so equal
      /// data hashes alike.
      /// </summary>
      public bool Equals(InitializationData other)
      {
        return
          Title == other.Title &&
          Content == other.Content &&
          YesButtonText == other.YesButtonText &&
          NoButtonText == other.NoButtonText;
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

    public class Factory : PlaceholderFactory<
      InitializationData
      , IYesNoDialog>
    {
    }
  }
}
