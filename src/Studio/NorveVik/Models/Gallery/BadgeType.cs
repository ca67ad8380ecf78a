/*
 * Badge kinds zero through three, with None as zero.
 */
namespace Studio.NorveVik.Models.Gallery
{
	public enum BadgeType
	{
		None = 0,
		ADPHonorableMention = 1,
		ADPSemiFinalist = 2,
		ADPCrowdFunded = 3
	}
}
