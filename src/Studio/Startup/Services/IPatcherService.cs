/*
 * Declares one parameterless operation, with no result, for launching the patcher and exiting.
 */
namespace Studio.Startup.Services
{
    public interface IPatcherService
    {
        void LaunchPatcherAndExit();
    }
}
