/// <summary>
/// The page-design side of a slot content item: the data it shows and the slot meta it sits in.
/// </summary>
public interface Ins_IPageDesign_ContentItemMeta
{
    Ins_IContentItemData ContentsItemData { get; set; }

    Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    /// <summary>
    /// Drops the meta's event handlers when its slot goes away.
    /// </summary>
    void Destroy();
}
