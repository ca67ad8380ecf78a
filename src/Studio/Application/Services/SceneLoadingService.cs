/*
 * Switches scenes by build index, so these constants must match the scene order in the build
 * settings.
 */
using UnityEngine.SceneManagement;

namespace Studio.Application.Services
{
    /// <summary>
    /// The initialization scene at index 0 is only named here; no method loads it.
    /// </summary>
    public class SceneLoadingService : ISceneLoadingService
    {
        public const int InitializationSceneIndex = 0;
        public const int BuildModeSceneIndex = 1;
        public const int InstructionModeSceneIndex = 2;
        
        public void LoadBuildMode()
        {
            SceneManager.LoadScene(BuildModeSceneIndex);
        }

        public void LoadInstructionMode()
        {
            SceneManager.LoadScene(InstructionModeSceneIndex);
        }
    }
}
