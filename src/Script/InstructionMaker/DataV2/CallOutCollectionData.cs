/*
 * Keeps callout items in two stores. One maps a part UID to a single item. The other groups, by
 * their cached step GUID, the items read from XML with an empty TargetPartUID. InitWithXml sorts
 * each parsed item into one store or the other. TryMigrateV1CalloutDataIfNeeded then takes the
 * serialized step list, resolves each grouped item to a part UID through its first callout step,
 * moves it into the UID map and empties the step map. WriteToXml writes both stores, so grouped
 * items that were never migrated are still saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using InstructionMaker.DataV2;

namespace Script.InstructionMaker.DataV2
{
    public class CallOutCollectionData : ICallOutCollectionData, IXMLInitializable, IXMLWritable
    {
        // Associated Ins_InsData
        private readonly Ins_InsData _insData;
        /// <summary>
        /// Holds the current-format items, one per part UID; a later item for the same UID replaces
        /// the earlier one.
        /// </summary>
        private readonly Dictionary<string, CallOutItemData> _callOutItemDataDic = new();
        /// <summary>
        /// Holds the items that had no part UID, keyed by the step GUID cached on each item. Only
        /// InitWithXml fills this map and only migration empties it.
        /// </summary>
        private readonly Dictionary<Guid, List<CallOutItemData>> _stepToCallOutItemDataListDic = new();

        public event Action OnCallOutDataChanged;

        public ICollection<CallOutItemData> AllCallOutItemData
        {
            get
            {
                // With no grouped items, the live values collection is returned without a copy.
                // Otherwise a new list is built from both stores. For example, 3 UID items plus
                // step lists of 1 and 2 items give 6.
                if (_stepToCallOutItemDataListDic.Count == 0)
                    return _callOutItemDataDic.Values;
                
                var result = new List<CallOutItemData>();
                
                result.AddRange(_callOutItemDataDic.Values);
                foreach (var list in _stepToCallOutItemDataListDic.Values)
                {
                    result.AddRange(list);
                }

                return result;
            }
        }

        public CallOutCollectionData(Ins_InsData insData)
        {
            _insData = insData;
        }

        public void InitWithXml(XmlElement xmlElement)
        {
            _callOutItemDataDic.Clear();

            var xmlNodeList = xmlElement.SelectNodes(CallOutItemData.NodeName);
            if (xmlNodeList == null)
                return;

            for (var i = 0; i < xmlNodeList.Count; i++)
            {
                var itemData = new CallOutItemData(_insData, xmlNodeList.Item(i) as XmlElement);
                // An item with a part UID goes through AddItemData, so loading raises
                // OnCallOutDataChanged once for each such item.
                if (!string.IsNullOrEmpty(itemData.TargetPartUID))
                {
                    AddItemData(itemData.TargetPartUID, itemData);
                }
                else
                {
                    // Gets the list for this step GUID, creating and storing it on first use.
                    if (!_stepToCallOutItemDataListDic.TryGetValue(itemData.CachedTargetPartParentStepGUID,
                            out var list))
                    {
                        _stepToCallOutItemDataListDic[itemData.CachedTargetPartParentStepGUID] =
                            list = new List<CallOutItemData>();
                    }

                    list.Add(itemData);
                }
            }
        }

        public void AddItemData(string partUID, CallOutItemData itemData)
        {
            // The UID is set on the item before it is stored, so TargetPartUID always matches its
            // key.
            itemData.TargetPartUID = partUID;

            // Replace existing if any
            _callOutItemDataDic[partUID] = itemData;
            OnCallOutDataChanged?.Invoke();
        }

        public void RemoveItemData(string partUID)
        {
            _callOutItemDataDic.Remove(partUID);
            // The event is raised even when the UID was not present.
            OnCallOutDataChanged?.Invoke();
        }
        
        public void RemoveItemData(List<string> partUidList)
        {
            // A batch removal raises a single event after all removals.
            foreach (var uid in partUidList)
            {
                _callOutItemDataDic.Remove(uid);
            }
            
            OnCallOutDataChanged?.Invoke();
        }

        public bool TryGetItemDataForPart(string partUID, out CallOutItemData itemData)
        {
            return _callOutItemDataDic.TryGetValue(partUID, out itemData);
        }

        public void TryMigrateV1CalloutDataIfNeeded(List<Ins_SerializedLDrawStep> serializedLDrawStepList)
        {
            foreach (var list in _stepToCallOutItemDataListDic.Values)
            {
                foreach (var itemData in list)
                {
                    // An item with no callout steps, or whose first step index is not below the
                    // list count, is not moved, and the Clear at the end discards it.
                    if (itemData.HasCalloutSteps())
                    {
                        var firstCalloutStepItemData = itemData.GetCalloutSteps().First();

                        if (firstCalloutStepItemData.SerializedStepIndex < serializedLDrawStepList.Count)
                        {
                            // The target part is the last entry of that step's AccessPath. For
                            // example, a first callout step index of 2 takes
                            // serializedLDrawStepList[2].AccessPath.Last().UID.
                            itemData.TargetPartUID = serializedLDrawStepList[firstCalloutStepItemData.SerializedStepIndex]
                                .AccessPath.Last().UID;
                            
                            // Writes the dictionary directly instead of calling AddItemData, so
                            // migration raises no OnCallOutDataChanged. An existing item with the
                            // same UID is replaced.
                            _callOutItemDataDic[itemData.TargetPartUID] = itemData;
                        }
                    }
                }
            }

            // After this, WriteToXml writes only the UID-keyed items.
            _stepToCallOutItemDataListDic.Clear();
        }

        public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            if (xmlDoc == null) throw new System.ArgumentNullException(nameof(xmlDoc));
            if (parentNode == null) throw new System.ArgumentNullException(nameof(parentNode));

            var xmlElement = xmlDoc.CreateElement("CallOutCollectionData");
            parentNode.AppendChild(xmlElement);
            
            // New V2 type data
            foreach (var callout in _callOutItemDataDic.Values)
            {
                callout.WriteToXml(xmlDoc, xmlElement);
            }
            
            // Legacy V1 type data
            foreach (var callOutItemDataList in _stepToCallOutItemDataListDic.Values)
            {
                foreach (var itemData in callOutItemDataList)
                {
                    itemData.WriteToXml(xmlDoc, xmlElement);
                }
            }
        }
    }
}
