/*
 * Rewrites an instruction XML document from the layout with top-level ContentItems,
 * BufferExchangeCollectionData and CallOutCollectionData into the layout where those items sit
 * inside pages, slots and steps. ConvertToV1 works on a clone and builds one GUID-to-node lookup
 * before anything moves. It then runs three passes in a fixed order. Content items go to their
 * page's first slot or to their step's parent. Buffer exchange items go under a BufferExchange
 * child of their cached step, together with the content items parented to them. Callout items go
 * under a CallOut child of their cached step. Items whose GUIDs cannot be resolved stay where they
 * were.
 */
using System.Linq;
using Script.InstructionMaker.DataV2;
using UnityEngine;

namespace Script.InstructionMaker.Converter.V1
{
    public static class InstructionV1Converter
    {
        const string k_BufferExchangeCollectionDataNodeNameV1 = "BufferExchange";
        const string k_CallOutCollectionDataNodeNameV1 = "CallOut";

        /// <summary>
        /// Throws XmlException when the Instruction root or its Pages child is missing;
        /// ContentItems and the two collection elements may be absent.
        /// </summary>
        public static System.Xml.XmlDocument ConvertToV1(System.Xml.XmlDocument xmlDoc, Ins_InsData insData)
        {
            // clone the input xmlDoc
            System.Xml.XmlDocument migratedDoc = xmlDoc.Clone() as System.Xml.XmlDocument;

            // make sure xmlDoc has rootNode
            System.Xml.XmlNode rootNode = migratedDoc.SelectSingleNode("Instruction");
            if (rootNode == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing rootNode node. Instruction");
            }

            System.Xml.XmlNode pagesNode = rootNode.SelectSingleNode("Pages");
            if (pagesNode == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing Pages node. Pages");
            }

            // rebuild the guid to xml node lookup dictionary
            var guidToXMLNodeDictionary = BuildGuidToXMLNodeDictionary(migratedDoc);

            //Handle Content
            MigrateItemsFromContentItemsToTheFirstSlot(migratedDoc, rootNode, guidToXMLNodeDictionary);
            //Handle BE
            MigrateBufferExchangeItemsToStep(migratedDoc, rootNode, guidToXMLNodeDictionary);
            //Handle CallOut
            MigrateCallOutItemsToStep(migratedDoc, rootNode, guidToXMLNodeDictionary);
            return migratedDoc;
        }

        /// <summary>
        /// Runs after the content pass, so ContentItems by then holds only items whose parent is
        /// not a page or step, such as those parented to a buffer exchange item; those are the ones
        /// moved under their item here.
        /// </summary>
        static void MigrateBufferExchangeItemsToStep(
            System.Xml.XmlDocument xmlDocument, System.Xml.XmlNode rootNode,
            System.Collections.Generic.Dictionary<System.Guid, System.Xml.XmlNode> guidToXMLNodeDictionary = null)
        {
            // A shared lookup stays usable after earlier passes have moved nodes, because it holds
            // the node objects themselves; a new one is built here only when none is passed.
            if (guidToXMLNodeDictionary == null)
            {
                guidToXMLNodeDictionary = BuildGuidToXMLNodeDictionary(xmlDocument);
            }

            // With no collection there is nothing to move; ContentItems is required only when the
            // collection exists.
            System.Xml.XmlNode bufferEXNodeCollectionData = rootNode.SelectSingleNode("BufferExchangeCollectionData");
            if (bufferEXNodeCollectionData == null)
            {
                return; // No buffer exchange data node found.
            }

            System.Xml.XmlNode contentsNode = rootNode.SelectSingleNode("ContentItems");
            if (contentsNode == null)
            {
                throw new System.Xml.XmlException("Invalid Instructions data format: Missing ContentItemsNode. ContentItems");
            }

            // Groups content items by parent GUID so each buffer exchange item can find its own
            // content in one lookup; items without a parseable parent GUID are ignored.
            var contentNodesByParentGUID = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<System.Xml.XmlNode>>();
            foreach (System.Xml.XmlNode childNode in contentsNode.ChildNodes)
            {
                if (ContentItemDataBase.TryParseParentGuidFromXMLNode(childNode as System.Xml.XmlElement, out System.Guid parentGUID))
                {
                    if (contentNodesByParentGUID.TryGetValue(parentGUID, out System.Collections.Generic.List<System.Xml.XmlNode> children) == false)
                    {
                        children = new System.Collections.Generic.List<System.Xml.XmlNode>();
                        contentNodesByParentGUID.Add(parentGUID, children);
                    }

                    children.Add(childNode);
                }
            }

            // Enumerates a snapshot because matched items are removed from the live child list
            // inside the loop.
            foreach (System.Xml.XmlNode bufferExchangeNode in new System.Collections.Generic.List<System.Xml.XmlNode>(bufferEXNodeCollectionData.ChildNodes.OfType<System.Xml.XmlNode>()))
            {
                // An item is moved only if it has its own GUID and a cached target step GUID, and
                // that step GUID is in the lookup; otherwise it stays in the collection.
                if (Ins_InsData.TryParseGuidFromXMLNode(bufferExchangeNode as System.Xml.XmlElement, out System.Guid bufferExchangeNodeGUIDString)
                    && BufferExchangeItemData.TryToParseCachedTargetPartParentStepGUID(bufferExchangeNode as System.Xml.XmlElement,
                        out System.Guid cachedTargetPartParentStepGUIDString)
                    && guidToXMLNodeDictionary.TryGetValue(cachedTargetPartParentStepGUIDString, out System.Xml.XmlNode stepNode))
                {
                    // Reuses the step's first BufferExchange child or appends a new one, so
                    // several items for one step share a container.
                    System.Xml.XmlNode beNodeCollection = stepNode.SelectSingleNode(k_BufferExchangeCollectionDataNodeNameV1);
                    if (beNodeCollection == null)
                    {
                        beNodeCollection = stepNode.AppendChild(xmlDocument.CreateElement(k_BufferExchangeCollectionDataNodeNameV1));
                    }

                    // The top-level collection element stays in the document, emptied of every
                    // moved item.
                    bufferEXNodeCollectionData.RemoveChild(bufferExchangeNode);
                    beNodeCollection.AppendChild(bufferExchangeNode);

                    // Content items parented to this buffer exchange item move under it in their
                    // original order.
                    if (contentNodesByParentGUID.TryGetValue(bufferExchangeNodeGUIDString, out System.Collections.Generic.List<System.Xml.XmlNode> contentNodeList))
                    {
                        foreach (System.Xml.XmlNode contentNode in contentNodeList)
                        {
                            contentsNode.RemoveChild(contentNode);
                            bufferExchangeNode.AppendChild(contentNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as the buffer exchange pass but moves no content items: callouts
        /// that resolve move into their step's CallOut child, and the rest stay in
        /// CallOutCollectionData.
        /// </summary>
        static void MigrateCallOutItemsToStep(
            System.Xml.XmlDocument xmlDocument, System.Xml.XmlNode rootNode,
            System.Collections.Generic.Dictionary<System.Guid, System.Xml.XmlNode> guidToXMLNodeDictionary = null)
        {
            if (guidToXMLNodeDictionary == null)
            {
                guidToXMLNodeDictionary = BuildGuidToXMLNodeDictionary(xmlDocument);
            }

            System.Xml.XmlNode callOutNodeCollection = rootNode.SelectSingleNode("CallOutCollectionData");
            if (callOutNodeCollection == null)
            {
                return; // No callout collection data node found.
            }

            foreach (System.Xml.XmlNode callOutNode in new System.Collections.Generic.List<System.Xml.XmlNode>(callOutNodeCollection.ChildNodes.OfType<System.Xml.XmlNode>()))
            {
                if (Ins_InsData.TryParseGuidFromXMLNode(callOutNode as System.Xml.XmlElement, out System.Guid calloutNodeGUIDString) &&
                    CallOutItemData.TryToParseCachedTargetPartParentStepGUID(callOutNode as System.Xml.XmlElement, out System.Guid cachedTargetPartParentStepGUIDString) &&
                    guidToXMLNodeDictionary.TryGetValue(cachedTargetPartParentStepGUIDString, out System.Xml.XmlNode stepNode))
                {
                    System.Xml.XmlNode calloutNodeCollection = stepNode.SelectSingleNode(k_CallOutCollectionDataNodeNameV1);
                    if (calloutNodeCollection == null)
                    {
                        calloutNodeCollection = stepNode.AppendChild(xmlDocument.CreateElement(k_CallOutCollectionDataNodeNameV1));
                    }

                    callOutNodeCollection.RemoveChild(callOutNode);
                    calloutNodeCollection.AppendChild(callOutNode);
                }
            }
        }

        static void MigrateItemsFromContentItemsToTheFirstSlot(System.Xml.XmlDocument xmlDocument, System.Xml.XmlNode rootNode,
            System.Collections.Generic.Dictionary<System.Guid, System.Xml.XmlNode> guidToXMLNodeDictionary = null)
        {
            if (guidToXMLNodeDictionary == null)
            {
                guidToXMLNodeDictionary = BuildGuidToXMLNodeDictionary(xmlDocument);
            }

            //Part 1: Rebuilding content data node structure.
            System.Xml.XmlNode contentsNode = rootNode.SelectSingleNode("ContentItems");
            if (contentsNode == null)
            {
                return; // No content items found, continue migration.
            }

            // Iterates over a snapshot because matched items are removed from ContentItems inside
            // the loop.
            foreach (System.Xml.XmlNode contentItem in new System.Collections.Generic.List<System.Xml.XmlNode>(contentsNode.ChildNodes.OfType<System.Xml.XmlNode>()))
            {
                if (ContentItemDataBase.TryParseParentGuidFromXMLNode(contentItem as System.Xml.XmlElement, out System.Guid parentGUID) &&
                    guidToXMLNodeDictionary.TryGetValue(parentGUID, out System.Xml.XmlNode parentNode))
                {
                    // Only Page and Step parents are handled here; items parented to any other
                    // node, or to an unknown GUID, stay in ContentItems for the later passes.
                    switch (parentNode.Name)
                    {
                        case "Page":
                            // Page-level content goes into the page's first Slot and stays put,
                            // with a warning, if the page has none.
                            System.Xml.XmlNode slot = parentNode.SelectSingleNode("Slot");
                            if (slot == null)
                            {
                                Debug.LogWarning($"Page {parentGUID} does not have a slot to put content item into.");
                                break;
                            }

                            contentsNode.RemoveChild(contentItem);
                            slot.AppendChild(contentItem);
                            break;
                        case "Step":
                            // Step nodes in the lookup are always the first Step of a Slot, so the
                            // content lands in that Slot beside the step.
                            System.Xml.XmlNode stepNodeCollection = parentNode.ParentNode;
                            contentsNode.RemoveChild(contentItem);
                            stepNodeCollection.AppendChild(contentItem);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Indexes content items, buffer exchange items, pages, slots and each slot's first Step by
        /// GUID. Nodes without a parseable GUID are left out. Dictionary.Add throws
        /// ArgumentException if two indexed nodes share a GUID. Callout items are not indexed,
        /// since they are only ever looked up by their step.
        /// </summary>
        static System.Collections.Generic.Dictionary<System.Guid, System.Xml.XmlNode> BuildGuidToXMLNodeDictionary(System.Xml.XmlDocument xmlDocument)
        {
            var guidToXMLNodeDictionary = new System.Collections.Generic.Dictionary<System.Guid, System.Xml.XmlNode>();
            System.Xml.XmlNode rootNode = xmlDocument.SelectSingleNode("Instruction");
            System.Xml.XmlNode that = rootNode.SelectSingleNode("ContentItems");
            if (that != null)
            {
                foreach (System.Xml.XmlNode locationItem in that.ChildNodes)
                {
                    if (Ins_InsData.TryParseGuidFromXMLNode(locationItem, out System.Guid itemGUIDString))
                    {
                        guidToXMLNodeDictionary.Add(itemGUIDString, locationItem);
                    }
                }
            }

            that = rootNode.SelectSingleNode("BufferExchangeCollectionData");
            if (that != null)
            {
                foreach (System.Xml.XmlNode bufferExchangeItem in that.ChildNodes)
                {
                    if (Ins_InsData.TryParseGuidFromXMLNode(bufferExchangeItem, out System.Guid itemGUIDString))
                    {
                        guidToXMLNodeDictionary.Add(itemGUIDString, bufferExchangeItem);
                    }
                }
            }

            // When there are no pages, the content and buffer exchange entries already collected
            // are still returned.
            System.Xml.XmlNodeList pageNodeList = rootNode?.SelectSingleNode("Pages")?.SelectNodes("Page");
            if (pageNodeList == null)
            {
                return guidToXMLNodeDictionary; //no page node?
            }

            foreach (System.Xml.XmlNode pageNode in pageNodeList)
            {
                if (Ins_InsData.TryParseGuidFromXMLNode(pageNode, out System.Guid pageGUIDString))
                {
                    guidToXMLNodeDictionary.Add(pageGUIDString, pageNode);
                }

                System.Xml.XmlNodeList slotNodeList = pageNode.SelectNodes("Slot");
                if (slotNodeList == null)
                {
                    continue; // No Slot nodes found, continue to next Page node.
                }

                foreach (System.Xml.XmlNode slotNode in slotNodeList)
                {
                    if (Ins_InsData.TryParseGuidFromXMLNode(slotNode, out System.Guid slotGUIDString))
                    {
                        guidToXMLNodeDictionary.Add(slotGUIDString, slotNode);
                    }

                    System.Xml.XmlNode stepNode = slotNode.SelectSingleNode("Step");
                    if (stepNode != null && Ins_InsData.TryParseGuidFromXMLNode(stepNode, out System.Guid stepGUIDString))
                    {
                        guidToXMLNodeDictionary.Add(stepGUIDString, stepNode);
                    }
                }
            }

            return guidToXMLNodeDictionary;
        }
    }
}
