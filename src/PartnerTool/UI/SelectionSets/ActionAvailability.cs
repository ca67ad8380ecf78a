namespace PartnerTool.UI.SelectionSets {
    /// <summary>
    /// Which row actions of a selection set are enabled.
    /// </summary>
    public struct ActionAvailability {
        public bool CanAddSelected { get; set; }
        public bool CanRemoveSelected { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }
    }
}
