namespace Studio.Application.Tutorial
{
    /// <summary>
    /// Runs the guided tutorial of the build mode.
    /// </summary>
    public interface ITutorialManager
    {
        void StartTutorial();
    }
}
