namespace Modules.UI
{
    /// <summary>
    /// On-screen entry of a part in the step editor's list.
    /// </summary>
    public interface Ins_IStepEditor_PartItem
    {
        /// <summary>
        /// Redraws the entry; false when it is not ready yet and must be retried.
        /// </summary>
        bool UpdateAll();
    }
}
