/*
 * NoModerationNeeded is minus one, so PendingModeration takes zero and the rest take one through
 * three.
 */
namespace Studio.NorveVik.Models.Gallery
{
	public enum ModerationAction
	{
		NoModerationNeeded = -1,
		PendingModeration,
		FullAccess,
		DisplayOnly,
		ForcePrivate,
	}
}
