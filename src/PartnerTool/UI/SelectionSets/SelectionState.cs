namespace PartnerTool.UI.SelectionSets {
    /// <summary>
    /// How much of a selection set the current selection covers.
    /// </summary>
    public enum SelectionState {
        NotSelected,
        PartiallySelected,
        FullySelected
    }
}
