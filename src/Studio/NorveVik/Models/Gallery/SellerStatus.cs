/*
 * NotASeller is minus one, while Ok through Former take zero through three.
 */
namespace Studio.NorveVik.Models.Gallery
{
	public enum SellerStatus
	{
		NotASeller = -1,
		Ok,
		Pending,
		Revoked,
		Former
	}
}
