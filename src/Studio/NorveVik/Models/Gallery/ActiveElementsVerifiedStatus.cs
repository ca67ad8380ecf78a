/*
 * Two boolean-like values, zero and one, plus NotVerified set apart at 99.
 */
namespace Studio.NorveVik.Models.Gallery
{
	public enum ActiveElementsVerifiedStatus
	{
		False = 0,
		True = 1,
		NotVerified = 99,
	}
}
