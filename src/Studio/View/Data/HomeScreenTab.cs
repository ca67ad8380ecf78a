/*
 * The home screen's six tabs; Home is the zero default.
 */
namespace Studio.View.Data
{
  public enum HomeScreenTab
  {
    Home,
    Gallery,
    MyStudioAndMyLikes,
    ModelDetails,
    LEGOSets,
    LEGOSetDetails
  }
}
