/*
 * Three back button modes, with None as the zero default.
 */
namespace Studio.View.Data
{
  public enum HomeScreenBackButtonMode
  {
    None,
    CloseScreen,
    LastTab
  }
}
