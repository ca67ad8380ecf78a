/*
 * Okay dialog with a checkbox. The setup data adds the checkbox label and its starting state. The
 * submit data carries whether okay was chosen and the final checkbox state. A Zenject placeholder
 * factory builds the dialog from the setup data.
 */
namespace Studio.View.Dialogs
{
  public interface IOkayDialogWithCheckbox : IOkayDialog<IOkayDialogWithCheckbox.SubmitData>
  {
    public struct InitializationData : IOkayDialogInitializationData, System.IEquatable<InitializationData>
    {
      public string Title { get; set; }
      public string Content { get; set; }
      public bool IsChecked { get; set; }
      public string CheckboxText { get; set; }
      public string OkayButtonText { get; set; }

      /// <summary>
      /// Value equality over all five properties, with strings compared by content. GetHashCode
      /// combines the same five, so equal data hashes equally and can serve as a dictionary key.
      /// </summary>
      public bool Equals(InitializationData other)
      {
        return
          Title == other.Title &&
          Content == other.Content &&
          IsChecked == other.IsChecked &&
          CheckboxText == other.CheckboxText &&
          OkayButtonText == other.OkayButtonText;
      }

      public override bool Equals(object obj)
      {
        return obj is InitializationData other && Equals(other);
      }

      public override int GetHashCode()
      {
        return System.HashCode.Combine(Title, Content, IsChecked, CheckboxText, OkayButtonText);
      }
    }

    public struct SubmitData
    {
      public bool IsOkay { get; set; }
      public bool IsChecked { get; set; }
    }

    public class Factory : Zenject.PlaceholderFactory<
      InitializationData
      , IOkayDialogWithCheckbox>
    {
    }
  }
}
