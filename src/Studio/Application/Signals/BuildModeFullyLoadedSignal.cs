/*
 * Has no members apart from its constructor; only the type itself carries meaning.
 */
namespace Studio.Application.Signals
{
    public class BuildModeFullyLoadedSignal
    {
        public BuildModeFullyLoadedSignal()
        {
        }
    }
}
