/// <summary>
/// Undo step for an arrow item's depth. The constructor pushes the two depths one further apart:
/// raising from 2 to 5 stores old 1 and new 6, while 5 to 2 stores old 6 and new 1. Equal depths
/// take the else branch, so 3 and 3 give old 4 and new 2. Undo and redo assign the stored depth and
/// raise the depth-change notification.
/// </summary>
public class Change_Ins_PageDesign_ArrowItem_DepthAction : Ins_PageDesign_UndoAction {

    private Ins_ArrowItemData m_itemData;

    private int m_oldDepth;
    private int m_newDepth;

    public Change_Ins_PageDesign_ArrowItem_DepthAction(Ins_ArrowItemData arrowData, int oldDepth, int newDepth)
    {
        m_itemData = arrowData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        if (m_newDepth > m_oldDepth){
            m_newDepth++;
            m_oldDepth--;
        }else{
            m_newDepth--;
            m_oldDepth++;
        }
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.Depth = m_oldDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.Depth = m_newDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }
}
