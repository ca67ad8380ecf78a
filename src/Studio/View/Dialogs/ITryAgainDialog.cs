/*
 * Dialog built by a Zenject factory from a title and content. It reports the user's choice as a
 * bool through Submitted.
 */
using System;

using Studio.UI;

using Zenject;

namespace Studio.View.Dialogs
{
  public interface ITryAgainDialog
  {
    public struct InitializationData
    {
      public string Title { get; set; }
      public string Content { get; set; }
    }

    public class Factory : PlaceholderFactory<InitializationData, ITryAgainDialog>
    {
    }

    event Action<bool> Submitted;
  }
}
