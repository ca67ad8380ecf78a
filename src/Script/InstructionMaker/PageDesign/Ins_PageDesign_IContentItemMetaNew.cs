/*
 * Page-design content meta that links a parent page meta with its backing IContentItemData, both
 * settable.
 */
using Script.InstructionMaker.DataV2;

namespace Script.InstructionMaker.PageDesign
{
    public interface Ins_PageDesign_IContentItemMetaNew: Ins_IPageDesign_ContentItemMeta
    {
        Ins_PageDesign_PageItemMeta ParentPageMeta { get; set; }
        IContentItemData ContentsItemData { get; set; }
    }
}
