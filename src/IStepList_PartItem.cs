using UnityEngine;

/// <summary>
/// A row of the step list that shows a part, a submodel or an empty step, bound to its meta.
/// </summary>
public interface IStepList_PartItem
{
    Transform Transform { get; }

    StepList_PartItemMeta PartItemMeta { get; set; }

    string Title { get; set; }

    /// <summary>
    /// Refreshes the whole row; false when the row could not update yet (e.g. not started).
    /// </summary>
    bool UpdateAll();
}
