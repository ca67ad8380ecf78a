namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// No explicit values, so reordering members changes each member's integer value.
    /// </summary>
    public enum PanelForOverlayT
    {
        PanelForOverlay,
        PanelForOverlayDepth1,

        /// <summary>
        /// The name dialogs use for the first overlay panel, the one named "PanelForOverlay".
        /// </summary>
        ONE = PanelForOverlay,
    }
}
