/*
 * Observable int index into a string option list, with lookups between index and string, a
 * string-value change event, and Setup for the options, start index and none-allowed flag.
 */
using Studio.Common.Observables;

namespace Studio.View.Utility
{
  public interface IObservableEnumSelection : IObservableValue<int>
  {
    string StringValue { get; set; }
    string[] Options { get; set; }
    bool AllowNone { get; set; }

    event IObservableValue<string>.ChangeEvent StringValueChanged;

    void Setup(string[] options, int initialValue = 0, bool allowNone = false);

    string IndexToString(int index);
    int StringToIndex(string option);
  }
}
