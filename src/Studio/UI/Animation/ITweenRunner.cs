/*
 * Contract for starting a tween and returning a handle to its running state.
 */
namespace Studio.UI.Animation
{
    public interface ITweenRunner
    {
        RunningTween Play(Tween tween);
    }
}
