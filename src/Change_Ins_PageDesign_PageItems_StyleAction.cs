/*
 * Undoable change of named properties on many page items, done through reflection. One dictionary
 * maps property names to new values shared by every item, and the constructor reads each named
 * property from each item into a per-item dictionary of old values. redo applies the shared new
 * values to every item, and undo restores each item's own old values.
 */
using System.Collections.Generic;
using UnityEngine;

public class Change_Ins_PageDesign_PageItems_StyleAction : Ins_PageDesign_UndoAction
{
    List<Ins_PageItemData> m_pageDataList;
    Dictionary<string, object> m_newParamsDic;
    Dictionary<Ins_PageItemData, Dictionary<string, object>> m_oldParamsDic;

    public Change_Ins_PageDesign_PageItems_StyleAction(List<Ins_PageItemData> pageDataList, Dictionary<string, object> paramsDic)
    {
        m_pageDataList = new List<Ins_PageItemData>(pageDataList);
        m_newParamsDic = paramsDic;
        // old
        m_oldParamsDic = new Dictionary<Ins_PageItemData, Dictionary<string, object>>();
        foreach (var pageData in pageDataList)
        {
            var saveDic = new Dictionary<string, object>();
            // Dictionary.Add throws if the same page item appears twice in the list.
            m_oldParamsDic.Add(pageData, saveDic);
            foreach (var param in paramsDic)
            {
                // GetProperty returns null for a name that the item's runtime type lacks, which
                // makes this call throw; every key must name a readable and writable public
                // instance property.
                var oldValue = pageData.GetType().GetProperty(param.Key).GetValue(pageData, new object[0]);
                saveDic[param.Key] = oldValue;
            }
        }
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        foreach (Ins_PageItemData itemData in m_pageDataList)
        {
            foreach (var kvp in m_oldParamsDic[itemData])
            {
                // For example, with key K set to 3, A holding 1 and B holding 2, redo sets both to
                // 3, and undo sets A back to 1 and B back to 2.
                itemData.GetType().GetProperty(kvp.Key).SetValue(itemData, kvp.Value, null);
            }
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        foreach (Ins_PageItemData itemData in m_pageDataList)
        {
            foreach (var kvp in m_newParamsDic)
            {
                itemData.GetType().GetProperty(kvp.Key).SetValue(itemData, kvp.Value, null);
            }
        }
    }
}
