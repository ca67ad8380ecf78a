using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The build-mode selection as services see it: the selected parts, their bounds and centre, and
/// the change notification.
/// </summary>
public interface ISelectionManager
{
    int SelectingCount { get; }

    List<LDrawPart> SelectingList { get; }

    /// <summary>
    /// The selected parts in model order (step by step, then by place in the step).
    /// </summary>
    List<LDrawPart> SortedSelectingList { get; }

    Vector3 PointingPosInWorld { get; set; }

    Vector3 CenterOfSelectingList { get; }

    /// <summary>
    /// Executed after every change of the selection.
    /// </summary>
    List<EventDelegate> OnChanged { get; }

    bool isAlreadySelecting(LDrawPart part);

    void addToSelection(LDrawPart part, bool isSilent = false);

    void addToSelection(IEnumerable<LDrawPart> parts, bool isSilent = false);

    void removeFromSelection(LDrawPart part, bool isSilent = false);

    void clearSelection();

    Bounds GetBoundsOfSelectingBricks();
}
