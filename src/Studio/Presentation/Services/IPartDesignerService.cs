/*
 * Single entry point that opens the part designer; it takes no arguments.
 */
namespace Studio.Presentation.Services
{
	public interface IPartDesignerService
	{
		void OpenPartDesigner();
	}
}
