namespace Studio.UI.Animation
{
    /// <summary>
    /// What a running tween does when its cancellation token fires.
    /// </summary>
    public enum TweenCancellationAction
    {
        Reset,    // Resets the tween to the beginning.
        Complete, // Completes the tween's progress.
        Keep      // Keeps the tween at its current progress.
    }
}
