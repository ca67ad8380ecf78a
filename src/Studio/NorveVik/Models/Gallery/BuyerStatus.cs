/*
 * Three buyer states, where Revoked follows UnconfirmedEmail and so takes two.
 */
namespace Studio.NorveVik.Models.Gallery
{
	public enum BuyerStatus
	{
		Ok = 0,
		UnconfirmedEmail = 1,
		Revoked
	}
}
