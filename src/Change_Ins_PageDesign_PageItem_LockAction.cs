/*
 * Undoable lock or unlock of one or more page items. The constructors copy the item list and
 * record each item's current IsLocked in a second list at the same index. redo sets every item to
 * the single new value, and undo gives each item back its own recorded value.
 */
using System.Collections.Generic;
using UnityEngine;

public class Change_Ins_PageDesign_PageItem_LockAction : Ins_PageDesign_UndoAction
{
    List<Ins_PageItemData> m_itemDataList;
    List<bool> m_oldLockList;
    bool m_newLock;

    public Change_Ins_PageDesign_PageItem_LockAction(List<Ins_PageItemData> pageDataList, bool newLock)
    {
        // Copying the list keeps the action's set of items fixed even if the caller later changes
        // its own list; the items themselves are still shared.
        m_itemDataList = new List<Ins_PageItemData>(pageDataList);
        m_oldLockList = new List<bool>();
        foreach (Ins_PageItemData item in pageDataList)
        {
            m_oldLockList.Add(item.IsLocked);
        }
        m_newLock = newLock;
    }

    public Change_Ins_PageDesign_PageItem_LockAction(Ins_PageItemData pageData, bool newLock)
    {
        m_itemDataList = new List<Ins_PageItemData>();
        m_oldLockList = new List<bool>();
        m_itemDataList.Add(pageData);
        m_oldLockList.Add(pageData.IsLocked);
        m_newLock = newLock;
    }

    public override void undo()
    {        
        ApplyCurrentSelectingItemMeta();
        for (int i = 0; i < m_itemDataList.Count; i++)
        {
            // For example, with A locked, B unlocked and newLock true, redo leaves both locked,
            // and undo returns A to locked and B to unlocked.
            m_itemDataList[i].IsLocked = m_oldLockList[i];
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        for (int i = 0; i < m_itemDataList.Count; i++)
        {
            m_itemDataList[i].IsLocked = m_newLock;
        }
    }
}
