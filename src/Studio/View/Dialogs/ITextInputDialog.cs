using Cysharp.Threading.Tasks;

using Studio.UI;

using UnityEngine;

using Zenject;

namespace Studio.View.Dialogs
{
  /// <summary>
  /// Text prompt. The result comes back from AwaitSubmitAsync rather than from an event.
  /// </summary>
  public interface ITextInputDialog : IView
  {
    public struct InitializationData
    {
      public string Title { get; set; }
      public string Content { get; set; }
      public string Placeholder { get; set; }
      public string ConfirmButtonText { get; set; }
    }

    public class Factory : PlaceholderFactory<InitializationData, ITextInputDialog>
    {
    }
    
    // Returns a tuple where the first value is whether or not they submitted the dialog, and the second is the text value submitted
    UniTask<(bool confirmed, string inputValue)> AwaitSubmitAsync();
  }
}
