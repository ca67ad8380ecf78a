/*
 * Declares loading of build mode and of instruction mode.
 */
namespace Studio.Application.Services
{
    public interface ISceneLoadingService
    {
        void LoadBuildMode();
        void LoadInstructionMode();
    }
}
