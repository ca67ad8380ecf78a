/*
 * Records one edit of an image item's rectangle, rotation, flips, opacity and cached image bytes.
 * The constructor reads the current values as the old state and takes the new ones from its
 * arguments. undo and redo each call ApplyCurrentSelectingItemMeta and then write one of the two
 * sets back onto the same item.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ImageItemAction : Ins_PageDesign_UndoAction
{
    Ins_ImageItemData m_itemData;
    Rect m_newContentRect;
    bool m_newIsFliped_H;
    bool m_newIsFliped_V;
    /// <summary>
    /// The initial value of 1 is always replaced, because the constructor assigns both opacity
    /// fields.
    /// </summary>
    float m_newOpacity = 1;
    float m_newRotation;
    byte[] m_newCachedImageData;

    Rect m_oldContentRect;
    bool m_oldIsFliped_H;
    bool m_oldIsFliped_V;
    float m_oldOpacity = 1;
    float m_oldRotation;
    byte[] m_oldCachedImageData;

    public Change_Ins_PageDesign_ImageItemAction(Ins_ImageItemData imageData, Rect newRect, float newRotation,
        bool newIsFliped_H, bool newIsFliped_V, float newOpacity, byte[] newImageData)
    {
        m_itemData = imageData;

        m_oldContentRect = imageData.ContentRect;
        m_oldRotation = imageData.Rotation;
        m_oldIsFliped_H = imageData.IsFliped_H;
        m_oldIsFliped_V = imageData.IsFliped_V;
        m_oldOpacity = imageData.Opacity;
        // Arrays are references, so this keeps the item's current byte array object itself, not a
        // copy of its contents; the same holds for newImageData.
        m_oldCachedImageData = imageData.CachedImageData;

        // No argument is checked, so redo writes each value exactly as it was passed.
        m_newContentRect = newRect;
        m_newRotation = newRotation;
        m_newIsFliped_H = newIsFliped_H;
        m_newIsFliped_V = newIsFliped_V;
        m_newOpacity = newOpacity;
        m_newCachedImageData = newImageData;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.ContentRect = m_oldContentRect;
        m_itemData.Rotation = m_oldRotation;
        m_itemData.IsFliped_H = m_oldIsFliped_H;
        m_itemData.IsFliped_V = m_oldIsFliped_V;
        m_itemData.Opacity = m_oldOpacity;
        m_itemData.CachedImageData = m_oldCachedImageData;
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.ContentRect = m_newContentRect;
        m_itemData.Rotation = m_newRotation;
        m_itemData.IsFliped_H = m_newIsFliped_H;
        m_itemData.IsFliped_V = m_newIsFliped_V;
        m_itemData.Opacity = m_newOpacity;
        m_itemData.CachedImageData = m_newCachedImageData;
    }
}
