/*
 * User roles where Buyer is one, the next eleven follow through twelve, and SuperAdmin sits apart
 * at 99.
 */
namespace Studio.NorveVik.Models.Gallery
{
	public enum UserType
	{
		Buyer = 1,
		Seller,
		CatalogAdmin,
		CollageModerator,
		InventoryAdmin,
		DiscussionModerator,
		HelpEditor,
		TranslatedHelpEditor,
		CommunityOverseer,
		LinksAdmin,
		AdminBackup,
		HallOfFame,
		SuperAdmin = 99
	}
}
