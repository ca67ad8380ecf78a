/*
 * Keys for the two sub-tabs switched by the combined tab's TabView.
 */
namespace Studio.View.Data
{
  public enum HomeScreenMyStudioAndMyLikesTab
  {
    MyStudio,
    MyLikes
  }
}
