/// <summary>
/// Ins_PageDesign_BomItem_DepthAction
/// </summary>
public class Change_Ins_PageDesign_BOMItem_DepthAction : Ins_PageDesign_UndoAction
{
    #region feilds
    /// <summary>
    /// The single item whose Depth is set by undo and redo.
    /// </summary>
    Ins_BOMItemData m_itemData;
    int m_oldDepth;
    int m_newDepth;
    #endregion

    #region construct/destruct
    public Change_Ins_PageDesign_BOMItem_DepthAction(Ins_BOMItemData itemData, int oldDepth,int newDepth)
    {
        m_itemData = itemData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // The passed depths are pushed one step further apart in the direction of the move, and
        // equal depths are treated as a move down. For example, old 3 and new 5 are stored as old
        // 2 and new 6. Old 5 and new 3 become old 6 and new 2. Old 4 and new 4 become old 5 and
        // new 3.
        if (m_newDepth > m_oldDepth)
        {
            m_newDepth++;
            m_oldDepth--;
        }
        else
        {
            m_newDepth--;
            m_oldDepth++;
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

        m_itemData.Depth = m_oldDepth;

        // Called after Depth is assigned, so whatever it notifies sees the updated value.
        m_itemData.NotifyComponenetDepthChanged();

    }
    public override void redo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致redo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();

        m_itemData.Depth = m_newDepth;

        m_itemData.NotifyComponenetDepthChanged();
    }

    
}
#endregion
