/*
 * Undo actions for page design settings, each holding a before and an after snapshot of one group
 * of style values. Every constructor reads the current ("old") values from its target and only
 * stores the "new" values it is given; constructing an action writes nothing. Undo writes the old
 * set and redo writes the new set. The page and parts-list actions write into a shared style
 * object and, when a page or step is attached, flip that item's use-global-style flag. The size
 * guide actions write straight onto one item.
 */
using SizeGuideItemData = InstructionMaker.DataV2.SizeGuideItemData;
using PriviNex.Studio.Common.Runtime;
using PriviNex.UI;
using UnityEngine;

/// <summary>
/// Undo step for the page style group: background, border, line separators, slot spacing and unit.
/// With a page attached it moves between two states: after redo the page follows the shared style,
/// which holds the new values; after undo the shared style holds the old values and the page is
/// detached, carrying the new values as its own.
/// </summary>
public class Change_Ins_PageDesign_PageStyleAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Shared style object that both undo and redo overwrite; the constructor reads the old values
    /// from it, so it must not be null.
    /// </summary>
    private Ins_StyleData m_styleData;
    /// <summary>
    /// Optional page; when null the action only swaps the shared style and skips both the base call
    /// and the page flag work.
    /// </summary>
    private Ins_PageItemData m_pageData;
    private bool m_oldIsUsingBackground;
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;
    /// <summary>
    /// Byte arrays are held by reference and nothing here clones them, so an in-place edit of the
    /// same array would change what undo or redo writes back.
    /// </summary>
    private byte[] m_oldBgImageData;
    private byte[] m_newBgImageData;
    /// <summary>
    /// Display type and scale for the background image are swapped together with the image bytes.
    /// </summary>
    private Ins_ImageDisplayT m_oldImageDisplayType;
    private Ins_ImageDisplayT m_newImageDisplayType;
    private float m_oldImageScale;
    private float m_newImageScale;
    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    private int m_oldBorderRadius;
    private int m_newBorderRadius;
    /// <summary>
    /// Column and row separators have separate on/off flags but share one thickness and one color.
    /// </summary>
    private bool m_oldUseLineSeparator_Columns;
    private bool m_newUseLineSeparator_Columns;
    private bool m_oldUseLineSeparator_Rows;
    private bool m_newUseLineSeparator_Rows;
    private int m_oldLineSeparator_Thickness;
    private int m_newLineSeparator_Thickness;
    private Color m_oldLineSeparator_Color;
    private Color m_newLineSeparator_Color;
    private Vector2 m_oldSlotSpacing;
    private Vector2 m_newSlotSpacing;
    /// <summary>
    /// Read from and written to the shared style's PaddingUnit, but on the page the same value
    /// lands in PageSlotSpacingUnit.
    /// </summary>
    private Ins_StyleHelper.LengthUnitT m_oldUnit;
    private Ins_StyleHelper.LengthUnitT m_newUnit;
    
    /// <summary>
    /// New values arrive in the same group order as the fields: background, border, line
    /// separators, slot spacing, then unit.
    /// </summary>
    public Change_Ins_PageDesign_PageStyleAction(Ins_StyleData styleData, Ins_PageItemData pageData, bool newUseColor, Color newColor, byte[] newImage, Ins_ImageDisplayT newDisplayType, float newScale,
        bool newUseBorder, Color newBorderColor, int newBorderThickness, int newBorderRadius
        , bool newUseLineSeparator_Columns, bool newUseLineSeparator_Rows, int newLineSeparatorThickness, Color newLineSeparatorColor
        , Vector2 newSlotSpacing, Ins_StyleHelper.LengthUnitT newUnit)
    {
        m_styleData = styleData;
        m_pageData = pageData;
        // Old values are whatever the shared style holds when the action is built; if the new
        // values were already written to it, old and new would match and undo would change
        // nothing.
        m_oldIsUsingBackground = styleData.IsPageUseBgColor;
        m_oldBgColor = styleData.PageBgColor;
        m_oldBgImageData = styleData.PageBgImageData;
        m_oldImageDisplayType = styleData.PageBgImageDisplayType;
        m_oldImageScale = styleData.PageBgImageScale;
        
        m_oldIsUsingBorder = styleData.IsPageUseBorder;
        m_oldBorderColor = styleData.PageBorderColor;
        m_oldBorderThickness = styleData.PageBorderThickness;
        m_oldBorderRadius = styleData.PageBorderRadius;
        
        m_oldUseLineSeparator_Columns = styleData.IsPageUseLineSeparator_Columns;
        m_oldUseLineSeparator_Rows = styleData.IsPageUseLineSeparator_Rows;
        m_oldLineSeparator_Thickness = styleData.PageLineSeparatorThickness;
        m_oldLineSeparator_Color = styleData.PageLineSeparatorColor;
        
        // Slot spacing is a Vector2 taken from the InMili property and paired with the shared
        // PaddingUnit.
        m_oldSlotSpacing = styleData.PageSlotSpacingInMili;
        m_oldUnit = styleData.PaddingUnit;
        
        // New values are only stored here; nothing is applied until redo runs.
        m_newIsUsingBackground = newUseColor;
        m_newBgColor = newColor;
        m_newBgImageData = newImage;
        m_newImageDisplayType = newDisplayType;
        m_newImageScale = newScale;
        
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBorderColor;
        m_newBorderThickness= newBorderThickness;
        m_newBorderRadius= newBorderRadius;
        
        m_newUseLineSeparator_Columns = newUseLineSeparator_Columns;
        m_newUseLineSeparator_Rows = newUseLineSeparator_Rows;
        m_newLineSeparator_Thickness = newLineSeparatorThickness;
        m_newLineSeparator_Color = newLineSeparatorColor;
        
        m_newSlotSpacing = newSlotSpacing;
        m_newUnit = newUnit;
    }

    public override void undo()
    {
        // The base call runs before any field is written, and only when a page is attached.
        if (m_pageData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }
        
        // The shared style is restored whether or not a page is attached.
        m_styleData.IsPageUseBgColor = m_oldIsUsingBackground;
        m_styleData.PageBgColor = m_oldBgColor;
        m_styleData.PageBgImageData = m_oldBgImageData;
        m_styleData.PageBgImageDisplayType = m_oldImageDisplayType;
        m_styleData.PageBgImageScale = m_oldImageScale;
        
        m_styleData.IsPageUseBorder = m_oldIsUsingBorder;
        m_styleData.PageBorderColor = m_oldBorderColor;
        m_styleData.PageBorderThickness = m_oldBorderThickness;
        m_styleData.PageBorderRadius = m_oldBorderRadius;
        
        m_styleData.IsPageUseLineSeparator_Columns = m_oldUseLineSeparator_Columns;
        m_styleData.IsPageUseLineSeparator_Rows = m_oldUseLineSeparator_Rows;
        m_styleData.PageLineSeparatorThickness = m_oldLineSeparator_Thickness;
        m_styleData.PageLineSeparatorColor = m_oldLineSeparator_Color;
        
        m_styleData.PageSlotSpacingInMili = m_oldSlotSpacing;
        m_styleData.PaddingUnit = m_oldUnit;
        
        // With a page attached, the new values survive the undo on the page itself. Example:
        // shared border thickness changed from 1 to 3 with a page; after undo the shared style
        // holds 1 and the page holds 3 with its flag cleared.
        if (m_pageData != null)
        {
            // Cleared here and set back to true in redo; these are the only writes to this flag in
            // the class.
            m_pageData.IsUseGlobalStyle = false;
            m_pageData.IsPageUseBgColor = m_newIsUsingBackground;
            m_pageData.PageBgColor = m_newBgColor;
            m_pageData.PageBgImageData = m_newBgImageData;
            m_pageData.PageBgImageDisplayType = m_newImageDisplayType;
            m_pageData.PageBgImageScale = m_newImageScale;
            
            m_pageData.IsPageUseBorder = m_newIsUsingBorder;
            m_pageData.PageBorderColor = m_newBorderColor;
            m_pageData.PageBorderThickness = m_newBorderThickness;
            m_pageData.PageBorderRadius = m_newBorderRadius;

            m_pageData.IsPageUseLineSeparator_Columns = m_newUseLineSeparator_Columns;
            m_pageData.IsPageUseLineSeparator_Rows = m_newUseLineSeparator_Rows;
            m_pageData.PageLineSeparatorThickness = m_newLineSeparator_Thickness;
            m_pageData.PageLineSeparatorColor = m_newLineSeparator_Color;

            m_pageData.PageSlotSpacingInMili = m_newSlotSpacing;
            // The unit goes to PageSlotSpacingUnit on the page, while the same value goes to
            // PaddingUnit on the shared style.
            m_pageData.PageSlotSpacingUnit = m_newUnit;
        
        }
    }

    public override void redo()
    {
        // Same guard as in undo: the base call is skipped when no page is attached.
        if (m_pageData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }
        
                
        // Redo writes the whole new set onto the shared style; the per-page fields written by undo
        // are left as they are.
        m_styleData.IsPageUseBgColor = m_newIsUsingBackground;
        m_styleData.PageBgColor = m_newBgColor;
        m_styleData.PageBgImageData = m_newBgImageData;
        m_styleData.PageBgImageDisplayType = m_newImageDisplayType;
        m_styleData.PageBgImageScale = m_newImageScale;
        
        m_styleData.IsPageUseBorder = m_newIsUsingBorder;
        m_styleData.PageBorderColor = m_newBorderColor;
        m_styleData.PageBorderThickness = m_newBorderThickness;
        m_styleData.PageBorderRadius = m_newBorderRadius;
        
        m_styleData.IsPageUseLineSeparator_Columns = m_newUseLineSeparator_Columns;
        m_styleData.IsPageUseLineSeparator_Rows = m_newUseLineSeparator_Rows;
        m_styleData.PageLineSeparatorThickness = m_newLineSeparator_Thickness;
        m_styleData.PageLineSeparatorColor = m_newLineSeparator_Color;
        
        m_styleData.PageSlotSpacingInMili = m_newSlotSpacing;
        m_styleData.PaddingUnit = m_newUnit;
        
        if (m_pageData != null)
        {
            // The only page change in redo; the page's own fields keep what undo put there and are
            // not rewritten.
            m_pageData.IsUseGlobalStyle = true;
        }
    }
}

/// <summary>
/// Undo step for the parts-list style group, with the same two-state pattern as the page style
/// action but attached to an optional step, and also tracking whether the parts list is visible.
/// </summary>
public class Change_Ins_PageDesign_PartsListStyleAction : Ins_PageDesign_UndoAction
{
    private Ins_StyleData m_styleData;
    /// <summary>
    /// Optional step; when null, undo and redo touch only the shared style.
    /// </summary>
    private Ins_StepItemData m_StepData;

    /// <summary>
    /// Visibility lives only on the shared style: undo and redo swap it there and it is never
    /// copied to the step.
    /// </summary>
    private bool m_oldVisible;
    private bool m_newVisible;
    
    private bool m_oldIsUsingBackground;
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;
    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    private int m_oldBorderRadius;
    private int m_newBorderRadius;
    /// <summary>
    /// Part scale is a float written to PartsListPartScale on both the shared style and the step.
    /// </summary>
    private float m_oldItemScale;
    private float m_newItemScale;
    /// <summary>
    /// Font family is a string reference; whatever is captured, null included, is written back
    /// unchanged.
    /// </summary>
    private string m_oldFontFamily;
    private string m_newFontFamily;
    private FontStyle m_oldFontStyle;
    private FontStyle m_newFontStyle;
    private int m_oldFontSize;
    private int m_newFontSize;
    private Color m_oldFontColor;
    private Color m_newFontColor;
    private Vector2 m_oldFontOffsetInMili;
    private Vector2 m_newFontOffsetInMili;
    /// <summary>
    /// The new-value partner is spelled m_NewPaddingInMili, and both undo and redo use that
    /// spelling.
    /// </summary>
    private Vector4 m_oldPaddingInMili;
    private Vector4 m_NewPaddingInMili;
    private Vector2 m_oldSpacingInMili;
    private Vector2 m_newSpacingInMili;
    /// <summary>
    /// Captured from the shared style's PaddingUnit, the same property the page style action writes
    /// its unit to.
    /// </summary>
    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
    
    /// <summary>
    /// New values come in the order visibility, background, border, scale, font, padding, spacing,
    /// unit.
    /// </summary>
    public Change_Ins_PageDesign_PartsListStyleAction(Ins_StyleData styleData, Ins_StepItemData stepData
        , bool newVisible
        , bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius
        , float newScale, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset, Vector4 newPadding
        , Vector2 newSpacing, Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        // As in the page action, the old set is read from the shared style at construction and the
        // new set is only stored.
        m_styleData = styleData;
        m_StepData = stepData;
        // The style must not be null here; visibility is the first value read from it.
        m_oldVisible = styleData.IsVisiblePartsList;

        m_oldIsUsingBackground = styleData.IsPartsListUseBgColor;
        m_oldBgColor = styleData.PartsListBgColor;
        m_oldIsUsingBorder = styleData.IsPartsListUseBorder;
        m_oldBorderColor = styleData.PartsListBorderColor;
        m_oldBorderThickness = styleData.PartsListBorderThickness;
        m_oldBorderRadius = styleData.PartsListBorderRadius;
        m_oldItemScale = styleData.PartsListPartScale;
        m_oldFontFamily = styleData.PartsListFontFamily;
        m_oldFontStyle = styleData.PartsListFontStyle;
        m_oldFontSize = styleData.PartsListFontSize;
        m_oldFontColor = styleData.PartsListFontColor;
        m_oldFontOffsetInMili = styleData.PartsListFontOffsetInMili;
        m_oldPaddingInMili = styleData.PartsListPaddingInMili;
        m_oldSpacingInMili = styleData.PartsListSpacingInMili;
        m_oldPaddingUnit = styleData.PaddingUnit;
        
        // new properties
        m_newVisible = newVisible;
        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;
        m_newItemScale = newScale;
        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_newFontOffsetInMili = newFontOffset;
        m_NewPaddingInMili = newPadding;
        m_newSpacingInMili = newSpacing;
        m_newPaddingUnit = newPaddingUnit;
    }

    /// <summary>
    /// Restores the shared style to the old values. If a step is attached, the new values are
    /// copied onto the step and the step is detached from the global style, so the step keeps the
    /// new look while the global style shows the old one.
    /// </summary>
    public override void undo()
    {
        // The base call precedes any writes and happens only with a step attached.
        if (m_StepData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }
        
        // Visibility reverts with the rest of the shared style; the step gets no visibility value
        // below.
        m_styleData.IsVisiblePartsList = m_oldVisible;

        m_styleData.IsPartsListUseBgColor = m_oldIsUsingBackground;
        m_styleData.PartsListBgColor = m_oldBgColor;
        m_styleData.IsPartsListUseBorder = m_oldIsUsingBorder;
        m_styleData.PartsListBorderColor = m_oldBorderColor;
        m_styleData.PartsListBorderThickness = m_oldBorderThickness;
        m_styleData.PartsListBorderRadius = m_oldBorderRadius;
        m_styleData.PartsListPartScale = m_oldItemScale;
        m_styleData.PartsListFontFamily = m_oldFontFamily;
        m_styleData.PartsListFontStyle = m_oldFontStyle;
        m_styleData.PartsListFontSize = m_oldFontSize;
        m_styleData.PartsListFontColor = m_oldFontColor;
        m_styleData.PartsListFontOffsetInMili = m_oldFontOffsetInMili;
        m_styleData.PartsListPaddingInMili = m_oldPaddingInMili;
        m_styleData.PartsListSpacingInMili = m_oldSpacingInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;
        
        if (m_StepData != null)
        {
            m_StepData.IsPartsListUseGlobalStyle = false;
            // Step property names differ from the style's in places: IsPartsListUseBackground here
            // against IsPartsListUseBgColor on the shared style.
            m_StepData.IsPartsListUseBackground = m_newIsUsingBackground;
            m_StepData.PartsListBgColor = m_newBgColor;
            m_StepData.IsPartsListUseBorder = m_newIsUsingBorder;
            m_StepData.PartsListBorderColor = m_newBorderColor;
            m_StepData.PartsListBorderThickness = m_newBorderThickness;
            m_StepData.PartsListBorderRadius = m_newBorderRadius;
            m_StepData.PartsListPartScale = m_newItemScale;
            m_StepData.PartsListFontFamily = m_newFontFamily;
            m_StepData.PartsListFontStyle = m_newFontStyle;
            m_StepData.PartsListFontSize = m_newFontSize;
            m_StepData.PartsListFontColor = m_newFontColor;
            m_StepData.PartsListFontOffsetInMili = m_newFontOffsetInMili;
            m_StepData.PartsListPaddingInMili = m_NewPaddingInMili;
            m_StepData.PartsListSpacingInMili = m_newSpacingInMili;
            // The step takes the unit under the same PaddingUnit name the shared style uses.
            m_StepData.PaddingUnit = m_newPaddingUnit;
        }
    }

    public override void redo()
    {
        if (m_StepData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }
        
        // Redo applies new visibility and style to the shared object; the step's own fields
        // written by undo are kept but not rewritten.
        m_styleData.IsVisiblePartsList = m_newVisible;
        
        m_styleData.IsPartsListUseBgColor = m_newIsUsingBackground;
        m_styleData.PartsListBgColor = m_newBgColor;
        
        m_styleData.IsPartsListUseBorder = m_newIsUsingBorder;
        m_styleData.PartsListBorderColor = m_newBorderColor;
        m_styleData.PartsListBorderThickness = m_newBorderThickness;
        m_styleData.PartsListBorderRadius = m_newBorderRadius;
        m_styleData.PartsListPartScale = m_newItemScale;
        
        m_styleData.PartsListFontFamily = m_newFontFamily;
        m_styleData.PartsListFontStyle = m_newFontStyle;
        m_styleData.PartsListFontSize = m_newFontSize;
        
        m_styleData.PartsListFontColor = m_newFontColor;
        m_styleData.PartsListFontOffsetInMili = m_newFontOffsetInMili;
        m_styleData.PartsListPaddingInMili = m_NewPaddingInMili;

        m_styleData.PartsListSpacingInMili = m_newSpacingInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;
        
        if (m_StepData != null)
        {
            // Setting the flag back to true is the only step change in redo.
            m_StepData.IsPartsListUseGlobalStyle = true;
        }
    }
}

/// <summary>
/// Undo step for one size guide item's own style, content rectangle and length indicator settings.
/// There is no shared style: old and new values are read from and written to the item, its
/// use-global-style flag included.
/// </summary>
public class Change_Ins_PageDesign_SizeGuideAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Required: the constructor reads from it, and undo and redo dereference it with no null
    /// check.
    /// </summary>
    private SizeGuideItemData m_SizeGuideItemData;

    #region Old Style

    /// <summary>
    /// The item's global-style flag is swapped like any other field, not forced to a fixed value as
    /// in the two style actions.
    /// </summary>
    private bool m_oldGlobalStyle;
    private bool m_newGlobalStyle;
    
    /// <summary>
    /// ContentRect is part of the snapshot, so this action also restores the item's position and
    /// size, not only its look.
    /// </summary>
    private Rect m_oldRect;
    private Rect m_newRect;

    private bool m_oldIsUsingBackground;
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;
    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    private int m_oldBorderRadius;
    private int m_newBorderRadius;

    private string m_oldFontFamily;
    private string m_newFontFamily;
    private FontStyle m_oldFontStyle;
    private FontStyle m_newFontStyle;
    private int m_oldFontSize;
    private int m_newFontSize;
    private Color m_oldFontColor;
    private Color m_newFontColor;
    /// <summary>
    /// Stored under InMili names but read from and written to the item's InMm properties.
    /// </summary>
    private Vector4 m_oldPaddingInMili;
    private Vector4 m_NewPaddingInMili;
    private Vector2 m_oldAssemblyMarginInMili;
    private Vector2 m_NewAssemblyMarginInMili;
    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    /// <summary>
    /// The length indicator is a second style block with its own background, border, thickness and
    /// font, but no radius field.
    /// </summary>
    private bool m_oldIsUsingLengthIndicator;
    private bool m_newIsUsingLengthIndicator;
    private bool m_oldIsUsingLengthBackground;
    private bool m_newIsUsingLengthBackground;
    private Color m_oldLengthBgColor;
    private Color m_newLengthBgColor;
    private bool m_oldIsUsingLengthBorder;
    private bool m_newIsUsingLengthBorder;
    private Color m_oldLengthBorderColor;
    private Color m_newLengthBorderColor;
    private int m_oldLengthBorderThickness;
    private int m_newLengthBorderThickness;
    private string m_oldLengthFontFamily;
    private string m_newLengthFontFamily;
    private FontStyle m_oldLengthFontStyle;
    private FontStyle m_newLengthFontStyle;
    private int m_oldLengthFontSize;
    private int m_newLengthFontSize;
    private Color m_oldLengthFontColor;
    private Color m_newLengthFontColor;

    #endregion

    
    /// <summary>
    /// Takes 25 new values after the item: global flag, rectangle, the main style block of 13, then
    /// the length indicator block of 10.
    /// </summary>
    public Change_Ins_PageDesign_SizeGuideAction(SizeGuideItemData itemData, bool newUseGlobalStyle, Rect newRect, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit,
            bool newUseLengthIndicator, bool newUseLengthBGColor, Color newLengthBGColor, bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness, string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor)
    {
        m_SizeGuideItemData = itemData;
        
        // Old values come from the item itself at construction; new values are only stored.
        m_oldGlobalStyle = itemData.IsPartSizeGuideUseGlobalStyle;
        m_oldRect = itemData.ContentRect;
        
        m_oldIsUsingBackground = itemData.IsPartSizeGuideUseBackground;
        m_oldBgColor = itemData.PartSizeGuideBgColor;
        m_oldIsUsingBorder = itemData.IsPartSizeGuideUseBorder;
        m_oldBorderColor = itemData.PartSizeGuideBorderColor;
        m_oldBorderThickness = itemData.PartSizeGuideBorderThickness;
        m_oldBorderRadius = itemData.PartSizeGuideBorderRadius;
        
        m_oldFontFamily = itemData.PartSizeGuideFontFamily;
        m_oldFontStyle = itemData.PartSizeGuideFontStyle;
        m_oldFontSize = itemData.PartSizeGuideFontSize;
        m_oldFontColor = itemData.PartSizeGuideFontColor;
        m_oldPaddingInMili = itemData.PartSizeGuidePaddingInMm;
        m_oldAssemblyMarginInMili = itemData.PartSizeGuideAssemblyMarginInMm;
        m_oldPaddingUnit = itemData.PaddingUnit;

        m_oldIsUsingLengthIndicator = itemData.IsPartSizeGuideUseLengthIndicator;
        m_oldIsUsingLengthBackground = itemData.IsPartSizeGuideUseLengthBackground;
        m_oldLengthBgColor = itemData.PartSizeGuideLengthBgColor;
        m_oldIsUsingLengthBorder = itemData.IsPartSizeGuideUseLengthBorder;
        m_oldLengthBorderColor = itemData.PartSizeGuideLengthBorderColor;
        m_oldLengthBorderThickness = itemData.PartSizeGuideLengthBorderThickness;
        m_oldLengthFontFamily = itemData.PartSizeGuideLengthFontFamily;
        m_oldLengthFontStyle = itemData.PartSizeGuideLengthFontStyle;
        m_oldLengthFontSize = itemData.PartSizeGuideLengthFontSize;
        m_oldLengthFontColor = itemData.PartSizeGuideLengthFontColor;
        
        // new properties
        m_newGlobalStyle = newUseGlobalStyle;
        m_newRect = newRect;
        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_NewPaddingInMili = newPadding;
        m_NewAssemblyMarginInMili = newAssemblyMargin;
        m_newPaddingUnit = newPaddingUnit;

        m_newIsUsingLengthIndicator = newUseLengthIndicator;
        m_newIsUsingLengthBackground = newUseLengthBGColor;
        m_newLengthBgColor = newLengthBGColor;
        m_newIsUsingLengthBorder = newUseLengthBorder;
        m_newLengthBorderColor = newLengthBordercolor;
        m_newLengthBorderThickness = newLengthBorderThickness;
        m_newLengthFontFamily = newLengthFontFamily;
        m_newLengthFontStyle = newLengthFontStyle;
        m_newLengthFontSize = newLengthFontSize;
        m_newLengthFontColor = newLengthFontColor;
    }

    public override void undo()
    {
        // Called every time, before any field write, because the item is always present.
        ApplyCurrentSelectingItemMeta();
        m_SizeGuideItemData.IsPartSizeGuideUseBackground = m_oldIsUsingBackground;
        m_SizeGuideItemData.ContentRect = m_oldRect;
        m_SizeGuideItemData.PartSizeGuideBgColor = m_oldBgColor;
        m_SizeGuideItemData.IsPartSizeGuideUseBorder = m_oldIsUsingBorder;
        m_SizeGuideItemData.PartSizeGuideBorderColor = m_oldBorderColor;
        m_SizeGuideItemData.PartSizeGuideBorderThickness = m_oldBorderThickness;
        m_SizeGuideItemData.PartSizeGuideBorderRadius = m_oldBorderRadius;
        
        m_SizeGuideItemData.PartSizeGuideFontFamily = m_oldFontFamily;
        m_SizeGuideItemData.PartSizeGuideFontStyle = m_oldFontStyle;
        m_SizeGuideItemData.PartSizeGuideFontSize = m_oldFontSize;
        m_SizeGuideItemData.PartSizeGuideFontColor = m_oldFontColor;
        m_SizeGuideItemData.PartSizeGuidePaddingInMm = m_oldPaddingInMili;
        m_SizeGuideItemData.PartSizeGuideAssemblyMarginInMm = m_oldAssemblyMarginInMili;
        m_SizeGuideItemData.PaddingUnit = m_oldPaddingUnit;
        
        m_SizeGuideItemData.IsPartSizeGuideUseLengthIndicator = m_oldIsUsingLengthIndicator;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBackground = m_oldIsUsingLengthBackground;
        m_SizeGuideItemData.PartSizeGuideLengthBgColor = m_oldLengthBgColor;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBorder = m_oldIsUsingLengthBorder;
        m_SizeGuideItemData.PartSizeGuideLengthBorderColor = m_oldLengthBorderColor;
        m_SizeGuideItemData.PartSizeGuideLengthBorderThickness = m_oldLengthBorderThickness;
        m_SizeGuideItemData.PartSizeGuideLengthFontFamily = m_oldLengthFontFamily;
        m_SizeGuideItemData.PartSizeGuideLengthFontStyle = m_oldLengthFontStyle;
        m_SizeGuideItemData.PartSizeGuideLengthFontSize = m_oldLengthFontSize;
        m_SizeGuideItemData.PartSizeGuideLengthFontColor = m_oldLengthFontColor;
        // The global-style flag is written last in undo and in redo, after every other field
        // already holds its restored value.
        m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = m_oldGlobalStyle;
    }

    public override void redo()
    {
        // Redo mirrors undo field by field with the new set, again writing the flag last.
        ApplyCurrentSelectingItemMeta();
        m_SizeGuideItemData.IsPartSizeGuideUseBackground = m_newIsUsingBackground;
        m_SizeGuideItemData.ContentRect = m_newRect;
        m_SizeGuideItemData.PartSizeGuideBgColor = m_newBgColor;
        m_SizeGuideItemData.IsPartSizeGuideUseBorder = m_newIsUsingBorder;
        m_SizeGuideItemData.PartSizeGuideBorderColor = m_newBorderColor;
        m_SizeGuideItemData.PartSizeGuideBorderThickness = m_newBorderThickness;
        m_SizeGuideItemData.PartSizeGuideBorderRadius = m_newBorderRadius;

        m_SizeGuideItemData.PartSizeGuideFontFamily = m_newFontFamily;
        m_SizeGuideItemData.PartSizeGuideFontStyle = m_newFontStyle;
        m_SizeGuideItemData.PartSizeGuideFontSize = m_newFontSize;
        m_SizeGuideItemData.PartSizeGuideFontColor = m_newFontColor;
        m_SizeGuideItemData.PartSizeGuidePaddingInMm = m_NewPaddingInMili;
        m_SizeGuideItemData.PartSizeGuideAssemblyMarginInMm = m_NewAssemblyMarginInMili;
        
        m_SizeGuideItemData.PaddingUnit = m_newPaddingUnit;
        
        m_SizeGuideItemData.IsPartSizeGuideUseLengthIndicator = m_newIsUsingLengthIndicator;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBackground = m_newIsUsingLengthBackground;
        m_SizeGuideItemData.PartSizeGuideLengthBgColor = m_newLengthBgColor;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBorder = m_newIsUsingLengthBorder;
        m_SizeGuideItemData.PartSizeGuideLengthBorderColor = m_newLengthBorderColor;
        m_SizeGuideItemData.PartSizeGuideLengthBorderThickness = m_newLengthBorderThickness;
        m_SizeGuideItemData.PartSizeGuideLengthFontFamily = m_newLengthFontFamily;
        m_SizeGuideItemData.PartSizeGuideLengthFontStyle = m_newLengthFontStyle;
        m_SizeGuideItemData.PartSizeGuideLengthFontSize = m_newLengthFontSize;
        m_SizeGuideItemData.PartSizeGuideLengthFontColor = m_newLengthFontColor;
        m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = m_newGlobalStyle;
    }
}

/// <summary>
/// Undo step for moving a size guide item to another depth; the constructor moves the two stored
/// depths one step further apart before keeping them.
/// </summary>
public class Change_Ins_PageDesign_SizeGuideItem_DepthAction : Ins_PageDesign_UndoAction
{
    private SizeGuideItemData m_itemData;
    /// <summary>
    /// These hold the values after the constructor's adjustment, so they can differ by one from the
    /// arguments.
    /// </summary>
    private int m_oldDepth;
    private int m_newDepth;
    /// <summary>
    /// Both depths come from the caller; the item's current Depth is not read.
    /// </summary>
    public Change_Ins_PageDesign_SizeGuideItem_DepthAction(SizeGuideItemData itemData, int oldDepth, int newDepth)
    {
        m_itemData = itemData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // When new is greater than old, new gains one and old loses one: old 2, new 5 is stored as
        // old 1, new 6. Otherwise new loses one and old gains one: old 5, new 2 becomes old 6, new
        // 1.
        if (m_newDepth > m_oldDepth)
        {
            m_newDepth++;
            m_oldDepth--;
        }
        else
        {
            // Equal depths also land here, so 3 and 3 are stored as old 4, new 2.
            m_newDepth--;
            m_oldDepth++;
        }
    }

    public override void undo()
    {
        // Base call first, then the depth write, then the notification, so the notification runs
        // once Depth already holds the adjusted old value.
        ApplyCurrentSelectingItemMeta();
        m_itemData.Depth = m_oldDepth;
        m_itemData.NotifyComponentDepthChanged();
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        // Writes the adjusted new depth, for example 6 for a move from 2 to 5, then notifies the
        // same way undo does.
        m_itemData.Depth = m_newDepth;
        m_itemData.NotifyComponentDepthChanged();
    }
}
