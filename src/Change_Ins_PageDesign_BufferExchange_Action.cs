/*
 * Records a change to arbitrary named properties on a set of buffer exchange items, reading and
 * writing them by reflection. The constructor copies the item list, keeps the new-values
 * dictionary, and captures each item's current value for every key. undo and redo write the old or
 * new values, then clear and notify each item's parent step. After that they send notifications
 * from the first item only. undo also overwrites DisplacementDiff with the negated new value.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Change_Ins_PageDesign_BufferExchange_Action
/// </summary>
public class Change_Ins_PageDesign_BufferExchange_Action : Ins_PageDesign_UndoAction
{
    #region fields
    readonly List<BufferExchangeItemData> m_DataList;
    /// <summary>
    /// Kept by reference, so later changes the caller makes to this dictionary change what redo
    /// writes and which special cases undo and redo take.
    /// </summary>
    readonly Dictionary<string, object> m_newParamsDic;

    readonly Dictionary<BufferExchangeItemData, Dictionary<string, object>> m_oldParamsDic;
    #endregion

    #region construct/destruct
    public Change_Ins_PageDesign_BufferExchange_Action(List<BufferExchangeItemData> dataList, Dictionary<string, object> paramsDic)
    {

        // Copied, so later changes to the caller's list do not change which items are affected.
        m_DataList = new List<BufferExchangeItemData>(dataList);
        m_newParamsDic = paramsDic;

        m_oldParamsDic = new Dictionary<BufferExchangeItemData, Dictionary<string, object>>();
        foreach (var data in dataList)
        {

            var oldParamsDic_SingleData = new Dictionary<string, object>();
            // Add throws ArgumentException if the same item appears twice in dataList.
            m_oldParamsDic.Add(data, oldParamsDic_SingleData);

            foreach (var kp in paramsDic)
            {
                // Every key must name a readable public instance property on each item's runtime
                // type. Otherwise GetProperty returns null and the GetValue call throws
                // NullReferenceException.
                oldParamsDic_SingleData[kp.Key] = data.GetType().GetProperty(kp.Key).GetValue(data, new object[] { });
            }

        }

    }
    #endregion

    #region public functions

    #endregion

    #region private functions
    #endregion

    #region Ins_PageDesign_UndoAction

    public override void undo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致undo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();

        foreach (var data in m_DataList)
        {
            foreach (var kp in m_oldParamsDic[data])
            {
                // Each item gets back its own captured values, unlike redo, which applies one
                // shared set.
                data.GetType().GetProperty(kp.Key).SetValue(data, kp.Value, null);
            }

            if (data.CachedParentStepItemData != null)
            {
                data.CachedParentStepItemData.DefaultCameraControlInfo = null;
                data.CachedParentStepItemData.NotifyStepDataChanged();
            }

        }

        // 这里特殊处理DisplacementDiff
        // 现在缓冲零件的作用是与零件动画效果配合，那么就有动画对缓冲零件产生位移效果的情况，DisplacementDiff就是这部分效果的数据
        // 在修改CameraComA的位置时一定会改变最终的效果，所以我们应该在CameraComA发生变化时重置DisplacementDiff到designer中缓冲零件未产生动画位移前的效果
        // 如果没有DisplacementDiff就会出现缓冲零件最终位置越来越远的问题
        if (m_newParamsDic.ContainsKey("DisplacementDiff"))
        {
            // Runs after the loop above, so it replaces the DisplacementDiff just restored. For
            // example, a new value of (0, 2, 0) makes undo set (0, -2, 0). The cast requires the
            // stored value to be a boxed Vector3.
            foreach (var data in m_DataList)
            {
                data.GetType().GetProperty("DisplacementDiff").SetValue(data, -1 * (Vector3)m_newParamsDic["DisplacementDiff"], null);
            }
        }

        // change CalloutArrowProperty
        // fix bug of callout arrow
        if (m_DataList.Count > 0 && m_newParamsDic.ContainsKey("IsShowArrow"))
        {
            m_DataList[0].NotifyActiveStateChanged();
        }

        if (m_DataList.Count > 0)
        {
            // Only the first item is notified, even when the change covered several items.
            m_DataList[0].NotifyDataChanged();
        }
    }

    public override void redo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致redo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();

        foreach (var data in m_DataList)
        {
            foreach (var kp in m_newParamsDic)
            {
                data.GetType().GetProperty(kp.Key).SetValue(data, kp.Value, null);
            }

            if (data.CachedParentStepItemData != null)
            {
                data.CachedParentStepItemData.DefaultCameraControlInfo = null;
                data.CachedParentStepItemData.NotifyStepDataChanged();
            }
        }

        // change CalloutArrowProperty
        // fix bug of callout arrow
        if (m_DataList.Count > 0 && m_newParamsDic.ContainsKey("IsShowArrow"))
        {
            m_DataList[0].NotifyActiveStateChanged();
        }

        if (m_DataList.Count > 0)
        {
            m_DataList[0].NotifyDataChanged();
        }
    }
    #endregion
}
