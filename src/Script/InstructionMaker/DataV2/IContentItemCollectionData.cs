/*
 * XML-loadable and XML-writable collection of content items grouped under a parent Guid. It offers
 * a flat view of every item and a change event, and add and remove both default notify to false.
 */
using System;
using System.Collections.Generic;

namespace Script.InstructionMaker.DataV2
{
    public interface IContentItemCollectionData : IXMLInitializable, IXMLWritable
    {
        public const string NodeName = "ContentItems";

        ICollection<IContentItemData> AllContentItems { get; }

        void RemoveContentItem(Guid parentGUID, IContentItemData contentItem, bool notify = false);

        void AddToContentItems(Guid parentGUID, IContentItemData contentItem, bool notify = false);

        bool TryGetAllContentItemsForParent(Guid parentGUID, out List<IContentItemData> contentItems);

        event Action<IContentItemData> OnContentItemChanged;
    }
}
