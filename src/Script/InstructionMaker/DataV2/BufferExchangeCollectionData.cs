/*
 * Keeps at most one buffer-exchange item per part UID, loading the items from child XML elements
 * and writing them back under a "BufferExchangeCollectionData" element. InitWithXml empties the
 * map and passes each parsed item through AddItemData. As a result, items whose TargetPartUID is
 * null or empty are dropped with a warning, and a later item with the same UID replaces an earlier
 * one.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Script.InstructionMaker.DataV2
{
    public class BufferExchangeCollectionData : IBufferExchangeCollectionData, IXMLInitializable, IXMLWritable
    {
        private readonly Ins_InsData _insData;
        
        private readonly Dictionary<string, BufferExchangeItemData> _bufferExchangeItemDataDic = new();

        public BufferExchangeCollectionData(Ins_InsData insData)
        {
            _insData = insData;
        }
        
        public void InitWithXml(XmlElement xmlElement)
        {
            // Clearing first makes a second load replace the previous contents rather than merge
            // with them.
            _bufferExchangeItemDataDic.Clear();
            
            var xmlNodeList = xmlElement.SelectNodes(BufferExchangeItemData.NodeName);
            if (xmlNodeList == null)
                return;
            
            for (var i = 0; i < xmlNodeList.Count; i++)
            {
                var itemData = new BufferExchangeItemData(_insData, xmlNodeList.Item(i) as XmlElement);
                AddItemData(itemData.TargetPartUID, itemData);
            }
        }
        
        public void AddItemData(string partUID, BufferExchangeItemData itemData)
        {
            if (string.IsNullOrEmpty(partUID))
            {
                Debug.LogWarning($"BufferExchangeCollectionData.AddItemData: partUID is null or empty. Cannot add item data.");
                return;
            }
            
            // Setting the UID on the item keeps its TargetPartUID equal to the key it is stored
            // under.
            itemData.TargetPartUID = partUID;
            
            // Replace existing if any
            _bufferExchangeItemDataDic[partUID] = itemData;
        }

        public void RemoveItemData(string partUID, BufferExchangeItemData itemData)
        {
            if (string.IsNullOrEmpty(partUID))
            {
                Debug.LogWarning($"BufferExchangeCollectionData.RemoveItemData: partUID is null or empty. Cannot remove item data.");
                return;
            }

            // Removal goes by UID alone, and removing a UID that isn't stored does nothing.
            _bufferExchangeItemDataDic.Remove(partUID);
        }

        public bool TryGetItemDataForPart(string partUID, out BufferExchangeItemData itemData)
        {
            // This method has no empty-check, so a null partUID makes TryGetValue throw
            // ArgumentNullException.
            return _bufferExchangeItemDataDic.TryGetValue(partUID, out itemData);
        }
        
        public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            if (xmlDoc == null) throw new System.ArgumentNullException(nameof(xmlDoc));
            if (parentNode == null) throw new System.ArgumentNullException(nameof(parentNode));

            var xmlElement = xmlDoc.CreateElement("BufferExchangeCollectionData");
            parentNode.AppendChild(xmlElement);
            // Items are written in the dictionary's enumeration order, not in the order they were
            // added.
            foreach (var itemData in _bufferExchangeItemDataDic.Values)
            {
                itemData.WriteToXml(xmlDoc, xmlElement);
            }
        }
    }
}
