namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// No explicit values, so reordering members changes each member's integer value.
    /// </summary>
    public enum PanelForOverlayT
    {
        PanelForOverlay,
        PanelForOverlayDepth1,
    }
}
