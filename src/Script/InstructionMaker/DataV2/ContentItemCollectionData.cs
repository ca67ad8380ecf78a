/*
 * Groups text, image, arrow and size-guide content items by their parent GUID. Items are built
 * from XML child elements named after each kind and all written back under one "ContentItems"
 * element. InitWithXml walks the name-to-constructor table, so within a parent's list the items
 * are ordered by kind, in the table's enumeration order, rather than by document order. Adding and
 * removing raise OnContentItemChanged with the affected item only when the caller passes notify.
 * The nested Factory lets Zenject create instances from an Ins_InsData.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using InstructionMaker.DataV2;
using Zenject;

namespace Script.InstructionMaker.DataV2
{
    public class ContentItemCollectionData : IContentItemCollectionData, IXMLInitializable, IXMLWritable
    {
        /// <summary>
        /// Maps each parent GUID to its items. A list stays in the map even after all of its items
        /// are removed.
        /// </summary>
        private readonly Dictionary<Guid, List<IContentItemData>> _parentContentItems;
        private readonly Ins_InsData _insData;
        
        // I_contentItemData와 Ins_ArrowItemData와 같은 구현체의 커넥션 매퍼
        private readonly Dictionary<string, Func<Ins_InsData, XmlElement, IContentItemData>>
            _itemNodeToItemDataMapper;


        // Event for content item change
        public event Action<IContentItemData> OnContentItemChanged;

        public ICollection<IContentItemData> AllContentItems
        {
            get
            {
                // Builds a new list on every call, so changing the result does not change the
                // collection.
                var result = new List<IContentItemData>();
                foreach (var group in _parentContentItems.Values)
                {
                    result.AddRange(group);
                }

                return result;
            }
        }

        public ContentItemCollectionData(Ins_InsData insData)
        {
            _parentContentItems = new Dictionary<Guid, List<IContentItemData>>();
            
            // Keys are the XML element names that InitWithXml selects. A new content kind needs an
            // entry here and a matching case in Ins_PageDesign_ContentMetasNew.AddContent.
            _itemNodeToItemDataMapper = new Dictionary<string, Func<Ins_InsData, XmlElement, IContentItemData>>
            {
                { "Text", (insData, node) => new Ins_TextItemData(insData, node) },
                { "Image", (insData, node) => new Ins_ImageItemData(insData, node) },
                { "Arrow", (insData, node) => new Ins_ArrowItemData(insData, node) },
                { "SizeGuide", (insData, node) => new SizeGuideItemData(insData, node) }
            };
            
            _insData = insData;
        }

        public void InitWithXml(XmlElement xmlElement)
        {
            _parentContentItems.Clear();
            
            foreach (var (nodeName, dataCreator) in _itemNodeToItemDataMapper)
            {
                var nodes = xmlElement.SelectNodes(nodeName);
                if (nodes != null)
                {
                    for (var i = 0; i < nodes.Count; i++)
                    {
                        // Loading leaves notify at false, so no change events fire.
                        var itemData = dataCreator(_insData, nodes.Item(i) as XmlElement);
                        // Each item is filed under the parent GUID it parsed for itself.
                        AddToContentItems(itemData.ParentGUID, itemData);
                    }
                }
            }
        }

        public void AddToContentItems(Guid parentGUID, IContentItemData contentItem, bool notify = false)
        {
            // Overwrites the item's ParentGUID so that it always matches the list holding it.
            // Duplicates are not checked, so adding the same item twice stores it twice.
            contentItem.ParentGUID = parentGUID;
            
            if (!_parentContentItems.TryGetValue(parentGUID, out var contentItemGroup))
            {
                contentItemGroup = new List<IContentItemData>();
                _parentContentItems[parentGUID] = contentItemGroup;
            }
            
            contentItemGroup.Add(contentItem);

            if (notify)
            {
                NotifyContentItemsChanged(contentItem);
            }
        }

        public void RemoveContentItem(Guid parentGUID, IContentItemData contentItem, bool notify = false)
        {
            if (_parentContentItems.TryGetValue(parentGUID, out var contentItemGroup))
            {
                // Removes the first equal entry. An unknown parent or item changes nothing, but
                // the event still fires if notify is set.
                contentItemGroup.Remove(contentItem);
            }
            
            if (notify)
            {
                NotifyContentItemsChanged(contentItem);
            }
        }

        private void NotifyContentItemsChanged(IContentItemData contentItemData)
        {
            OnContentItemChanged?.Invoke(contentItemData);
        }

        public bool TryGetAllContentItemsForParent(Guid parentGUID, out List<IContentItemData> contentItems)
        {
            return _parentContentItems.TryGetValue(parentGUID, out contentItems);
        }

        public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            if (xmlDoc == null) throw new System.ArgumentNullException(nameof(xmlDoc));
            if (parentNode == null) throw new System.ArgumentNullException(nameof(parentNode));

            var xmlElement = xmlDoc.CreateElement("ContentItems");
            parentNode.AppendChild(xmlElement);
            
            // Output follows dictionary order over parents, then insertion order within each list.
            foreach (var contentItemGroup in _parentContentItems.Values)
            {
                foreach (var item in contentItemGroup)
                {
                    item.WriteToXml(xmlDoc, xmlElement);
                }
            }
        }

        /// <summary>
        /// Zenject implements Create(insData) for this placeholder factory.
        /// </summary>
        public class Factory : PlaceholderFactory<Ins_InsData, ContentItemCollectionData>
        {
        }
    }
}
