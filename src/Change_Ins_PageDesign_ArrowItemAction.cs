/*
 * Undo step for an arrow item's appearance. The constructor reads the item's current values as the
 * old state and takes the new values as arguments. Undo and redo each call
 * ApplyCurrentSelectingItemMeta first and then write one set of rotation, start and end styles,
 * thickness, color and point list back to the item.
 */
using UnityEngine;
using System.Collections.Generic;

public class Change_Ins_PageDesign_ArrowItemAction : Ins_PageDesign_UndoAction {

    private Ins_ArrowItemData m_itemData;

    private Rect m_oldContentRect;
    private Rect m_newContentRect;

    private float m_oldRotation;
    private float m_newRotation;

    private Ins_StyleHelper.ArrowStyleT m_oldStartStyle;
    private Ins_StyleHelper.ArrowStyleT m_newStartStyle;
    private Ins_StyleHelper.ArrowStyleT m_oldEndStyle;
    private Ins_StyleHelper.ArrowStyleT m_newEndStyle;

    private int m_oldThickness;
    private int m_newThickness;

    private Color m_oldColor;
    private Color m_newColor;

    private List<Vector2> m_oldPointList;
    private List<Vector2> m_newPointList;

    /// <summary>
    /// Must be built before the change reaches arrowData, because the old values are read from the
    /// item here.
    /// </summary>
    public Change_Ins_PageDesign_ArrowItemAction(Ins_ArrowItemData arrowData, Rect newRect, float newRotation,
        Ins_StyleHelper.ArrowStyleT newStartStyle,
        Ins_StyleHelper.ArrowStyleT newEndStyle,
        int newThickness,
        Color newColor,
        List<Vector2> newPointList)
    {
        m_itemData = arrowData;

        m_oldContentRect = arrowData.ContentRect;

        m_oldRotation = arrowData.Rotation;

        m_oldStartStyle = arrowData.StartStyle;
        m_oldEndStyle = arrowData.EndStyle;

        m_oldThickness = arrowData.Thickness;

        m_oldColor = arrowData.Color;

        // Keeps the reference that PointList returns; this line makes no copy of the list.
        m_oldPointList = arrowData.PointList;



        m_newContentRect = newRect;

        m_newRotation = newRotation;

        m_newStartStyle = newStartStyle;
        m_newEndStyle = newEndStyle;

        m_newThickness = newThickness;

        m_newColor = newColor;

        // Stored by reference as well, so later edits the caller makes to newPointList appear on
        // redo.
        m_newPointList = newPointList;
    }

    public override void undo()
    {
        // Runs before any property is written, in both directions.
        ApplyCurrentSelectingItemMeta();

        m_itemData.Rotation = m_oldRotation;

        m_itemData.StartStyle = m_oldStartStyle;
        m_itemData.EndStyle = m_oldEndStyle;

        m_itemData.Thickness = m_oldThickness;

        m_itemData.Color = m_oldColor;

        m_itemData.PointList = m_oldPointList;
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        m_itemData.Rotation = m_newRotation;

        m_itemData.StartStyle = m_newStartStyle;
        m_itemData.EndStyle = m_newEndStyle;

        m_itemData.Thickness = m_newThickness;

        m_itemData.Color = m_newColor;

        m_itemData.PointList = m_newPointList;
    }

}
