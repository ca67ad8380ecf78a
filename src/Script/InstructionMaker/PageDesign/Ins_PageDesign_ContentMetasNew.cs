/*
 * Holds the ordered list of page-design metas and creates the matching meta type for a content
 * item data object.
 */
using System.Collections.Generic;
using Script.InstructionMaker.DataV2;

namespace Script.InstructionMaker.PageDesign
{
    public class Ins_PageDesign_ContentMetasNew
    {
        public List<Ins_PageDesign_IContentItemMetaNew> ContentsList { get; set; }

        public Ins_PageDesign_ContentMetasNew()
        {
            ContentsList = new List<Ins_PageDesign_IContentItemMetaNew>();
        }

        public Ins_PageDesign_IContentItemMetaNew AddContent(IContentItemData contentData)
        {
            // Picks the meta class from the runtime type of the data. Any other type gives null,
            // and that null is still added to the list and returned.
            Ins_PageDesign_IContentItemMetaNew meta = contentData switch
            {
                Ins_TextItemData td => new Ins_PageDesign_TextItemMeta(td),
                Ins_ImageItemData id => new Ins_PageDesign_ImageItemMeta(id),
                Ins_ArrowItemData ad => new Ins_PageDesign_ArrowItemMeta(ad),
                global::InstructionMaker.DataV2.SizeGuideItemData sd => new global::InstructionMaker.PageDesign.SizeGuideItemMeta(sd),
                _ => null
            };

            AddContent(meta);
            return meta;
        }

        public void RemoveContent(Ins_PageDesign_IContentItemMetaNew contentMeta)
        {
            // Removes the first equal entry; a meta that isn't in the list is ignored.
            ContentsList.Remove(contentMeta);
        }

        public void AddContent(Ins_PageDesign_IContentItemMetaNew meta)
        {
            ContentsList.Add(meta);
        }
    }
}
