/*
 * Undo step that sets named properties on many arrow items through reflection. The constructor
 * takes each exchange item's ArrowItemData and reads the current value of every key in the
 * parameter dictionary as that item's old state. The dictionary itself serves as the new state.
 * Undo writes each item's own old values back, while redo writes the same new values to every
 * item.
 */
using System.Collections.Generic;
using System.Reflection;

public class Change_Ins_PageDesign_Arrow_Action : Ins_PageDesign_UndoAction {
    private List<Ins_ArrowItemData> m_DataList;

    private Dictionary<string, object> m_newParamsDic;
    private Dictionary<Ins_ArrowItemData, Dictionary<string, object>> m_oldParamsDic;

    public Change_Ins_PageDesign_Arrow_Action(List<BufferExchangeItemData> dataList, Dictionary<string,object> paramsDic)
    {
        m_DataList = new List<Ins_ArrowItemData>();
        // Held by reference, so later changes the caller makes to this dictionary affect redo.
        m_newParamsDic = paramsDic;
        m_oldParamsDic = new Dictionary<Ins_ArrowItemData, Dictionary<string, object>>();

        foreach (var data in dataList){
            m_DataList.Add(data.ArrowItemData);
        }

        foreach (var d in m_DataList){
            var dic = new Dictionary<string, object>();
            // The same arrow item appearing twice in dataList makes Add throw.
            m_oldParamsDic.Add(d, dic);
            foreach (var p in paramsDic){
                // Each key must name a public property of the item's runtime type that has a
                // getter and a setter. GetProperty returns null otherwise, and the call here or in
                // undo and redo then throws.
                dic[p.Key] = d.GetType().GetProperty(p.Key).GetValue(d, new object[]{});
            }
        }
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        foreach(var data in m_DataList){
            var paramDic = m_oldParamsDic[data];
            foreach(var p in paramDic){
                data.GetType().GetProperty(p.Key).SetValue(data, p.Value, null);
            }
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        
        foreach(var data in m_DataList){
            foreach(var p in m_newParamsDic){
                data.GetType().GetProperty(p.Key).SetValue(data, p.Value, null);
            }
        }
    }

}
