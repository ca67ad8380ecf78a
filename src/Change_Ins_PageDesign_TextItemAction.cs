/*
 * Records an edit to one text item on a page so it can be undone and redone: its text, content
 * rectangle, rotation, font settings, spacing, alignment and border. The constructor takes a
 * snapshot of all fifteen current values from the item and keeps the fifteen new values from its
 * arguments. Undo and redo each restore the page-design selection captured by the base class. They
 * then assign one full set, old or new, to the same item, so repeated undo and redo swap between
 * two complete states.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TextItemAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// The text item that both undo and redo write to. The constructor reads from it, so passing
    /// null fails at construction.
    /// </summary>
    private readonly Ins_TextItemData m_itemData;

    /// <summary>
    /// Each old field is read from the item and each new field comes from the caller, one pair per
    /// property of the item.
    /// </summary>
    private readonly string             m_oldTextVaule;
    private readonly string             m_newTextVaule;
    /// <summary>
    /// Rect, Color and the enums are value types, so the stored old values stay as they were even
    /// if the item is edited again before undo.
    /// </summary>
    private readonly Rect               m_oldContentRect;
    private readonly Rect               m_newContentRect;
    private readonly float              m_oldRotation;
    private readonly float              m_newRotation;
    private readonly int                m_oldFontSize;
    private readonly int                m_newFontSize;
    private readonly Color              m_oldFontColor;
    private readonly Color              m_newFontColor;
    private readonly string             m_oldFontFamily;
    private readonly string             m_newFontFamily;
    private readonly FontStyle          m_oldFontStyle;
    private readonly FontStyle          m_newFontStyle;
    private readonly int                m_oldLetterSpacing;
    private readonly int                m_newLetterSpacing;
    private readonly int                m_oldLineHeight;
    private readonly int                m_newLineHeight;
    private readonly Ins_TextItemData.HorizontalAlignmentT m_oldHorizontalAlignment;
    private readonly Ins_TextItemData.HorizontalAlignmentT m_newHorizontalAlignment;
    private readonly Ins_TextItemData.VerticalAlignmentT   m_oldVerticalAlignment;
    private readonly Ins_TextItemData.VerticalAlignmentT   m_newVerticalAlignment;
    private readonly bool               m_oldShowBorder;
    private readonly bool               m_newShowBorder;
    private readonly int                m_oldBorderThickness;
    private readonly int                m_newBorderThickness;
    private readonly int                m_oldBorderRadius;
    private readonly int                m_newBorderRadius;
    private readonly Color              m_oldBorderColor;
    private readonly Color              m_newBorderColor;

    /// <summary>
    /// The constructor has to run before the new values are written to textData, because the old
    /// values are taken from it at that moment. If it runs after, old and new are equal and undo
    /// changes nothing.
    /// </summary>
    public Change_Ins_PageDesign_TextItemAction(Ins_TextItemData textData, string newText, Rect newRect, float newRotation, string newFontFamily,
                                                FontStyle        newFontStyle,
                                                int              newFontSize,
                                                Color            newFontColor,
                                                int              newLetterSpacing,
                                                int              newLineHeight,
                                                Ins_TextItemData.HorizontalAlignmentT newHorizontalAlignment,
                                                Ins_TextItemData.VerticalAlignmentT   newVerticalAlignment,
                                                bool          showBorder,
                                                int           borderThickness,
                                                int           borderRadius,
                                                Color         borderColor)
    {
        m_itemData = textData;

        m_oldTextVaule       = textData.TextValue;
        m_oldContentRect     = textData.ContentRect;
        m_oldRotation        = textData.Rotation;
        m_oldFontFamily      = textData.FontFamily;
        m_oldFontStyle       = textData.FontStyle;
        m_oldFontSize        = textData.FontSize;
        m_oldFontColor       = textData.FontColor;
        m_oldLetterSpacing   = textData.LetterSpacing;
        m_oldLineHeight      = textData.LineHeight;
        m_oldHorizontalAlignment  = textData.HorizontalAlignment;
        m_oldVerticalAlignment    = textData.VerticalAlignment;
        m_oldShowBorder           = textData.ShowBorder;
        m_oldBorderThickness      = textData.BorderThickness;
        m_oldBorderRadius         = textData.BorderRadius;
        m_oldBorderColor          = textData.BorderColor;

        m_newTextVaule       = newText;
        m_newContentRect     = newRect;
        m_newRotation        = newRotation;
        m_newFontFamily      = newFontFamily;
        m_newFontStyle       = newFontStyle;
        m_newFontSize        = newFontSize;
        m_newFontColor       = newFontColor;
        m_newLetterSpacing   = newLetterSpacing;
        m_newLineHeight      = newLineHeight;
        m_newHorizontalAlignment  = newHorizontalAlignment;
        m_newVerticalAlignment    = newVerticalAlignment;
        // The border arguments have no "new" prefix but still feed the new-value fields, like the
        // rest.
        m_newShowBorder           = showBorder;
        m_newBorderThickness      = borderThickness;
        m_newBorderRadius         = borderRadius;
        m_newBorderColor          = borderColor;
    }

    public override void undo()
    {
        // Restore the selection recorded at construction before changing the item.
        ApplyCurrentSelectingItemMeta();
        
        // Every property is set, so undo fully restores the snapshot even if only one value was
        // edited.
        m_itemData.TextValue       = m_oldTextVaule;
        m_itemData.ContentRect     = m_oldContentRect;
        m_itemData.Rotation        = m_oldRotation;
        m_itemData.FontFamily      = m_oldFontFamily;
        m_itemData.FontStyle       = m_oldFontStyle;
        m_itemData.FontSize        = m_oldFontSize;
        m_itemData.FontColor       = m_oldFontColor;
        m_itemData.LetterSpacing   = m_oldLetterSpacing;
        m_itemData.LineHeight      = m_oldLineHeight;
        m_itemData.HorizontalAlignment  = m_oldHorizontalAlignment;
        m_itemData.VerticalAlignment    = m_oldVerticalAlignment;
        m_itemData.ShowBorder           = m_oldShowBorder;
        m_itemData.BorderColor          = m_oldBorderColor;
        m_itemData.BorderThickness      = m_oldBorderThickness;
        m_itemData.BorderRadius         = m_oldBorderRadius;
    }

    public override void redo()
    {
        // Applies the complete new set and does not depend on what undo left behind.
        ApplyCurrentSelectingItemMeta();

        m_itemData.TextValue       = m_newTextVaule;
        m_itemData.ContentRect     = m_newContentRect;
        m_itemData.Rotation        = m_newRotation;
        m_itemData.FontFamily      = m_newFontFamily;
        m_itemData.FontStyle       = m_newFontStyle;
        m_itemData.FontSize        = m_newFontSize;
        m_itemData.FontColor       = m_newFontColor;
        m_itemData.LetterSpacing   = m_newLetterSpacing;
        m_itemData.LineHeight      = m_newLineHeight;
        m_itemData.HorizontalAlignment  = m_newHorizontalAlignment;
        m_itemData.VerticalAlignment    = m_newVerticalAlignment;
        m_itemData.ShowBorder           = m_newShowBorder;
        m_itemData.BorderColor          = m_newBorderColor;
        m_itemData.BorderThickness      = m_newBorderThickness;
        m_itemData.BorderRadius         = m_newBorderRadius;
    }
}
