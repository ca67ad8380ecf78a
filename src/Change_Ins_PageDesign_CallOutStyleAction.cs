/*
 * Records one change to callout styling as a reversible step: the constructor snapshots the
 * current callout settings of a shared style object and stores the requested new ones. undo writes
 * the snapshot back into the shared style and, when a callout item was given, copies it onto the
 * item and clears the item's IsUseGlobalStyle flag. redo writes the new values into the shared
 * style and only sets that item flag back to true. Both methods call ApplyCurrentSelectingItemMeta
 * first when the item is present. The action must be built before the new values reach the style,
 * because the snapshot is read from the style at that moment.
 */
using UnityEngine;

/// <summary>
/// Ins_PageDesign_CallOutStyleAction
/// </summary>
public class Change_Ins_PageDesign_CallOutStyleAction : Ins_PageDesign_UndoAction
{
    #region feilds
    /// <summary>
    /// The shared style is always written. The callout item is optional, and when it is null only
    /// the shared style changes.
    /// </summary>
    Ins_StyleData m_styleData;
    /// <summary>
    /// Both the ApplyCurrentSelectingItemMeta call and all item writes in undo and redo sit behind
    /// a null check on this field.
    /// </summary>
    CallOutItemData m_itemData;

    /// <summary>
    /// Each setting below is an old/new pair. The old half is read from the style in the
    /// constructor, the new half comes from the arguments, and neither is changed after
    /// construction, so undo and redo can run any number of times in any order.
    /// </summary>
    bool m_oldShowAsRow;
    bool m_newShowAsRow;

    bool m_oldIsUsingBackground;
    bool m_newIsUsingBackground;
    /// <summary>
    /// Color is a value type in Unity, so these fields hold copies; later edits to the style's
    /// colors do not alter the snapshot.
    /// </summary>
    Color m_oldBgColor;
    Color m_newBgColor;

    bool m_oldIsUsingBorder;
    bool m_newIsUsingBorder;
    Color m_oldBorderColor;
    Color m_newBorderColor;
    int m_oldBorderThickness;
    int m_newBorderThickness;
    int m_oldBorderRadius;
    int m_newBorderRadius;

    bool m_oldIsShowDivider;
    bool m_newIsShowDivider;
    Color m_oldDividerColor;
    Color m_newDividerColor;
    int m_oldDividerThickness;
    int m_newDividerThickness;

    /// <summary>
    /// Font families are stored as given; nothing here checks for null or empty names before they
    /// are written back.
    /// </summary>
    string m_oldStepNumberFontFamily;
    string m_newStepNumberFontFamily;
    FontStyle m_oldStepNumberFontStyle;
    FontStyle m_newStepNumberFontStyle;
    int m_oldStepNumberFontSize;
    int m_newStepNumberFontSize;
    Color m_oldStepNumberFontColor;
    Color m_newStepNumberFontColor;

    bool m_oldIsShowMultiplier;
    bool m_newIsShowMultiplier;
    string m_oldMultiplierFontFamily;
    string m_newMultiplierFontFamily;
    FontStyle m_oldMultiplierFontStyle;
    FontStyle m_newMultiplierFontStyle;
    int m_oldMultiplierFontSize;
    int m_newMultiplierFontSize;
    Color m_oldMultiplierFontColor;
    Color m_newMultiplierFontColor;

    Ins_StyleHelper.ArrowStyleT m_oldArrowStyle;
    Ins_StyleHelper.ArrowStyleT m_newArrowStyle;
    int m_oldArrowThickness;
    int m_newArrowThickness;
    Color m_oldArrowColor;
    Color m_newArrowColor;

    /// <summary>
    /// Vector4 and Vector2 are value types, so padding and margin are copied. The padding unit is
    /// kept beside them so that undo and redo restore the numbers and their unit together; no unit
    /// conversion happens here.
    /// </summary>
    Vector4 m_oldPaddingInMili;
    Vector4 m_newPaddingInMili;
    Vector2 m_oldMarginInMili;
    Vector2 m_newMarginInMili;
    Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
    #endregion

    #region construct/destruct
    /// <summary>
    /// styleData is read at once, so a null styleData throws a NullReferenceException here. No new
    /// value is checked or clamped: a negative thickness or size is stored and later written
    /// exactly as passed.
    /// </summary>
    public Change_Ins_PageDesign_CallOutStyleAction(Ins_StyleData styleData, CallOutItemData callOutItemData
        ,bool newShowAsRow
        , bool newUseBGColor, Color newBGColor
        , bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius
        , bool newShowDivider, Color newDividerColor, int newDividerThickness
        , string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize, Color newStepNumberFontColor
        , bool newIsShowMultiplier, string newMultiplierFontFamily, FontStyle newMultiplierFontStyle, int newMultiplierFontSize, Color newMultiplierFontColor
        , Ins_StyleHelper.ArrowStyleT newArrowStyle, int newArrowThickness, Color newArrowColor
        , Vector4 newPadding, Vector2 newMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        // Only references are kept, so undo and redo write into these same objects rather than
        // into copies of them.
        m_styleData = styleData;
        m_itemData = callOutItemData;

        // The old values are taken from the shared style, not from the callout item, so undo puts
        // the style's values onto the item.
        m_oldShowAsRow = styleData.IsSubmodelCalloutAsRows;

        m_oldIsUsingBackground = styleData.IsCallOutUseBgColor;
        m_oldBgColor = styleData.CalloutBgColor;

        m_oldIsUsingBorder = styleData.IsCallOutUseBorder;
        m_oldBorderColor = styleData.CalloutBorderColor;
        m_oldBorderThickness = styleData.CalloutBorderThickness;
        m_oldBorderRadius = styleData.CalloutBorderRadius;

        m_oldIsShowDivider = styleData.IsCallOutShowDivider;
        m_oldDividerColor = styleData.CalloutDividerColor;
        m_oldDividerThickness = styleData.CalloutDividerThickness;

        m_oldStepNumberFontFamily = styleData.CallOutFontFamily;
        m_oldStepNumberFontStyle = styleData.CallOutFontStyle;
        m_oldStepNumberFontSize = styleData.CallOutFontSize;
        m_oldStepNumberFontColor = styleData.CallOutFontColor;

        m_oldIsShowMultiplier = styleData.IsVisibleCallOutMultiplier;
        m_oldMultiplierFontFamily = styleData.CallOutMultiplierFontFamily;
        m_oldMultiplierFontStyle = styleData.CallOutMultiplierFontStyle;
        m_oldMultiplierFontSize = styleData.CallOutMultiplierFontSize;
        m_oldMultiplierFontColor = styleData.CallOutMultiplierFontColor;

        m_oldArrowStyle = styleData.CalloutArrowStyle;
        m_oldArrowThickness = styleData.CalloutArrowThickness;
        m_oldArrowColor = styleData.CalloutArrowColor;

        m_oldPaddingInMili = styleData.CalloutPaddingInMili;
        m_oldMarginInMili = styleData.CalloutMarginInMili;
        m_oldPaddingUnit = styleData.PaddingUnit;

        // new data
        m_newShowAsRow = newShowAsRow;

        // New values are taken straight from the arguments, in the same grouping as the old ones
        // above.
        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newIsShowDivider = newShowDivider;
        m_newDividerColor = newDividerColor;
        m_newDividerThickness = newDividerThickness;

        m_newStepNumberFontFamily = newStepNumberFontFamily;
        m_newStepNumberFontStyle = newStepNumberFontStyle;
        m_newStepNumberFontSize = newStepNumberFontSize;
        m_newStepNumberFontColor = newStepNumberFontColor;

        m_newIsShowMultiplier = newIsShowMultiplier;
        m_newMultiplierFontFamily = newMultiplierFontFamily;
        m_newMultiplierFontStyle = newMultiplierFontStyle;
        m_newMultiplierFontSize = newMultiplierFontSize;
        m_newMultiplierFontColor = newMultiplierFontColor;

        m_newArrowStyle = newArrowStyle;
        m_newArrowThickness = newArrowThickness;
        m_newArrowColor = newArrowColor;

        m_newPaddingInMili = newPadding;
        m_newMarginInMili = newMargin;
        m_newPaddingUnit = newPaddingUnit;
    }

    #endregion

    #region public functions

    #endregion

    #region private functions
    #endregion

    #region Ins_PageDesign_UndoAction

    /// <summary>
    /// Order: the selection call runs first, then the shared style is restored, then the item gets
    /// the same old values. With no item, only the shared style changes and the selection call is
    /// skipped.
    /// </summary>
    public override void undo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致undo事在数据上仍然应用到原零件上
        if (m_itemData != null)
        {
            // The current selection is applied only when a callout item is present.
            ApplyCurrentSelectingItemMeta();
        }



        // UI effect
        m_styleData.IsSubmodelCalloutAsRows = m_oldShowAsRow;

        // Each group restores a flag together with the values it governs, so a background or
        // border comes back with the same color and sizes it had before.
        m_styleData.IsCallOutUseBgColor = m_oldIsUsingBackground;
        m_styleData.CalloutBgColor = m_oldBgColor;

        m_styleData.IsCallOutUseBorder = m_oldIsUsingBorder;
        m_styleData.CalloutBorderColor = m_oldBorderColor;
        m_styleData.CalloutBorderThickness = m_oldBorderThickness;
        m_styleData.CalloutBorderRadius = m_oldBorderRadius;

        m_styleData.IsCallOutShowDivider = m_oldIsShowDivider;
        m_styleData.CalloutDividerColor = m_oldDividerColor;
        m_styleData.CalloutDividerThickness = m_oldDividerThickness;

        m_styleData.CallOutFontFamily = m_oldStepNumberFontFamily;
        m_styleData.CallOutFontStyle = m_oldStepNumberFontStyle;
        m_styleData.CallOutFontSize = m_oldStepNumberFontSize;
        m_styleData.CallOutFontColor = m_oldStepNumberFontColor;

        m_styleData.IsVisibleCallOutMultiplier = m_oldIsShowMultiplier;
        m_styleData.CallOutMultiplierFontFamily = m_oldMultiplierFontFamily;
        m_styleData.CallOutMultiplierFontStyle = m_oldMultiplierFontStyle;
        m_styleData.CallOutMultiplierFontSize = m_oldMultiplierFontSize;
        m_styleData.CallOutMultiplierFontColor = m_oldMultiplierFontColor;

        m_styleData.CalloutArrowStyle = m_oldArrowStyle;
        m_styleData.CalloutArrowThickness = m_oldArrowThickness;
        m_styleData.CalloutArrowColor = m_oldArrowColor;

        // Padding, margin and unit are restored as one set, so the numbers are never paired with a
        // different unit than they had.
        m_styleData.CalloutPaddingInMili = m_oldPaddingInMili;
        m_styleData.CalloutMarginInMili = m_oldMarginInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;




        // logic data
        if (m_itemData != null)
        {
            // On undo the item stops using the global style and gets its own copy of the old
            // values written below.
            m_itemData.IsUseGlobalStyle = false;// important!

            // Example: old border thickness 2, new 4. The constructor reads 2 from the style. redo
            // writes 4 to the style and sets the item flag to true. undo writes 2 to the style and
            // to the item's BorderThickness and sets the flag to false. A second redo writes 4 to
            // the style, but the item's BorderThickness stays 2 while its flag is true again.
            m_itemData.IsCalloutAsRows = m_oldShowAsRow;

            m_itemData.IsUseBackground = m_oldIsUsingBackground;
            m_itemData.BgColor = m_oldBgColor;

            m_itemData.IsUseBorder = m_oldIsUsingBorder;
            m_itemData.BorderColor = m_oldBorderColor;
            m_itemData.BorderThickness = m_oldBorderThickness;
            m_itemData.BorderRadius = m_oldBorderRadius;

            m_itemData.IsShowDivider = m_oldIsShowDivider;
            m_itemData.DividerColor = m_oldDividerColor;
            m_itemData.DividerThickness = m_oldDividerThickness;

            m_itemData.CallOutFontFamily = m_oldStepNumberFontFamily;
            m_itemData.CallOutFontStyle = m_oldStepNumberFontStyle;
            m_itemData.CallOutFontSize = m_oldStepNumberFontSize;
            m_itemData.CallOutFontColor = m_oldStepNumberFontColor;

            m_itemData.IsShowMultiplier = m_oldIsShowMultiplier;
            m_itemData.MultiplierFontFamily = m_oldMultiplierFontFamily;
            m_itemData.MultiplierFontStyle = m_oldMultiplierFontStyle;
            m_itemData.MultiplierFontSize = m_oldMultiplierFontSize;
            m_itemData.MultiplierFontColor = m_oldMultiplierFontColor;

            m_itemData.ArrowStyle = m_oldArrowStyle;
            m_itemData.ArrowThickness = m_oldArrowThickness;
            m_itemData.ArrowColor = m_oldArrowColor;

            m_itemData.PaddingInMili = m_oldPaddingInMili;
            m_itemData.MarginInMili = m_oldMarginInMili;
            m_itemData.PaddingUnit = m_oldPaddingUnit;
        }
    }
    /// <summary>
    /// Writes the new values into the shared style in the same groups and order as undo. Unlike
    /// undo, it does not copy them onto the item; the only item change is the flag written at the
    /// end.
    /// </summary>
    public override void redo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致redo事在数据上仍然应用到原零件上
        if (m_itemData != null)
        {
            // Same call and condition as in undo, made before any style field is written.
            ApplyCurrentSelectingItemMeta();
        }


        // UI effect
        m_styleData.IsSubmodelCalloutAsRows = m_newShowAsRow;

        // Background, border, divider, font, multiplier, arrow and spacing groups follow, each
        // mirroring its counterpart in undo with the new value in place of the old.
        m_styleData.IsCallOutUseBgColor = m_newIsUsingBackground;
        m_styleData.CalloutBgColor = m_newBgColor;

        m_styleData.IsCallOutUseBorder = m_newIsUsingBorder;
        m_styleData.CalloutBorderColor = m_newBorderColor;
        m_styleData.CalloutBorderThickness = m_newBorderThickness;
        m_styleData.CalloutBorderRadius = m_newBorderRadius;

        m_styleData.IsCallOutShowDivider = m_newIsShowDivider;
        m_styleData.CalloutDividerColor = m_newDividerColor;
        m_styleData.CalloutDividerThickness = m_newDividerThickness;

        m_styleData.CallOutFontFamily = m_newStepNumberFontFamily;
        m_styleData.CallOutFontStyle = m_newStepNumberFontStyle;
        m_styleData.CallOutFontSize = m_newStepNumberFontSize;
        m_styleData.CallOutFontColor = m_newStepNumberFontColor;

        m_styleData.IsVisibleCallOutMultiplier = m_newIsShowMultiplier;
        m_styleData.CallOutMultiplierFontFamily = m_newMultiplierFontFamily;
        m_styleData.CallOutMultiplierFontStyle = m_newMultiplierFontStyle;
        m_styleData.CallOutMultiplierFontSize = m_newMultiplierFontSize;
        m_styleData.CallOutMultiplierFontColor = m_newMultiplierFontColor;

        m_styleData.CalloutArrowStyle = m_newArrowStyle;
        m_styleData.CalloutArrowThickness = m_newArrowThickness;
        m_styleData.CalloutArrowColor = m_newArrowColor;

        m_styleData.CalloutPaddingInMili = m_newPaddingInMili;
        m_styleData.CalloutMarginInMili = m_newMarginInMili;
        // The padding unit is written last among the style fields, after the padding and margin
        // values it belongs with.
        m_styleData.PaddingUnit = m_newPaddingUnit;


        // logic data
        if (m_itemData != null)
        {
            // Redo only points the item back at the global style and leaves the item's own copied
            // values as they are.
            m_itemData.IsUseGlobalStyle = true;// important!
        }
    }

    
    #endregion
}
