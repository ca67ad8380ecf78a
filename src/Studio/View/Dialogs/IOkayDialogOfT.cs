/*
 * Shared title, content and button text for dialog setup, plus a generic dialog view that delivers
 * a typed result through Submitted or by awaiting AwaitResultAsync.
 */
using System;

using Cysharp.Threading.Tasks;

using Studio.UI;
using Studio.UI.Components;


namespace Studio.View.Dialogs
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

    UniTask<TSubmitData> AwaitResultAsync();
  }
}
