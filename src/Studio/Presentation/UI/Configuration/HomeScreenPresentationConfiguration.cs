/*
 * Paging constants: one load covers 3 pages of 10, so 30 items.
 */
namespace Studio.Presentation.UI.Configuration
{
	public static class HomeScreenPresentationConfiguration
	{
		public const int PageSize = 10;
		public const int PagesPerLoad = 3;
	}
}
