/*
 * Holds the texts, alignment, overlay panel and vertical spacing that the yes/no dialog factories
 * receive for each dialog they create.
 */
namespace Script.UI_Script.PopUpDialog
{
    public struct YesNoDialogInitializationData
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public string YesText { get; set; }
        public string NoText { get; set; }
        public bool CenterAlign { get; set; }
        public PanelForOverlayT PanelForOverlay { get; set; }

        public int SpaceY { get; set; }
    }
}
