/*
 * Undoable change of the new-part highlight settings on a style object: the visible flag,
 * thickness and color. Old values are read from the style at construction. undo and redo write one
 * of the two three-value sets back without calling ApplyCurrentSelectingItemMeta.
 */
using UnityEngine;

public class Change_Ins_PageDesign_NewPartsHighlightStyleAction : Ins_PageDesign_UndoAction
{
    Ins_StyleData m_styleData;
    bool m_oldVisible;
    bool m_newVisible;
    int m_oldThickness;
    int m_newThickness;
    Color m_oldColor;
    Color m_newColor;

    public Change_Ins_PageDesign_NewPartsHighlightStyleAction(Ins_StyleData styleData,
        bool newVisible, int newThickness, Color newColor)
    {
        m_styleData = styleData;
        m_oldVisible = styleData.IsHighlightNewPart;
        m_oldThickness = styleData.HighlightNewPartThickness;
        m_oldColor = styleData.HighlightNewPartColor;

        // New values are stored as passed; a zero or negative thickness is not rejected here.
        m_newVisible = newVisible;
        m_newThickness = newThickness;
        m_newColor = newColor;
    }

    public override void undo()
    {
        m_styleData.IsHighlightNewPart = m_oldVisible;
        m_styleData.HighlightNewPartThickness = m_oldThickness;
        m_styleData.HighlightNewPartColor = m_oldColor;
    }

    public override void redo()
    {
        m_styleData.IsHighlightNewPart = m_newVisible;
        m_styleData.HighlightNewPartThickness = m_newThickness;
        m_styleData.HighlightNewPartColor = m_newColor;
    }
}
