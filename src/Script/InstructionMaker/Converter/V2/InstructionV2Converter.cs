/*
 * Rewrites an instruction XML document from the layout where items sit inside slots and steps into
 * the layout with top-level ContentItems, BufferExchangeCollectionData and CallOutCollectionData;
 * the V1 converter does the reverse. ConvertToV2 works on a clone and ensures the three collection
 * elements exist. It then writes a new GUID on every page, step, buffer exchange item and callout
 * item whose GUID does not parse, because the migration passes that follow throw on missing GUIDs.
 * Those passes move slot-level elements into ContentItems with a ParentGUID, move step buffer
 * exchange items and their arrows out, and move step callouts out, recording each item's step
 * GUID.
 */
using System.Linq;

namespace Script.InstructionMaker.Converter.V2
{
    public static class InstructionV2Converter
    {
        const string k_BufferExchangeCollectionDataNodeNameV1 = "BufferExchange";
        const string k_CallOutCollectionDataNodeNameV1 = "CallOut";

        /// <summary>
        /// Throws XmlException when the Instruction root or its Pages child is missing; the input
        /// document is left unchanged.
        /// </summary>
        public static System.Xml.XmlDocument ConvertToV2(System.Xml.XmlDocument xmlDoc)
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
            // make sure xmlDoc has pagesNode
            System.Xml.XmlNode pagesNode = rootNode.SelectSingleNode("Pages");
            if (pagesNode == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing Pages node. Pages");
            }

            // Existing collection elements are reused and missing ones are appended to the root,
            // so the migration passes can rely on their presence.
            System.Xml.XmlNode contentItemsNode = rootNode.SelectSingleNode("ContentItems");
            System.Xml.XmlNode bufferExchangeCollectionDataNode =
                rootNode.SelectSingleNode("BufferExchangeCollectionData");
            System.Xml.XmlNode callOutCollectionDataNode = rootNode.SelectSingleNode("CallOutCollectionData");

            // create 2.0 nodes
            if (contentItemsNode == null)
            {
                contentItemsNode = migratedDoc.CreateElement("ContentItems");
                rootNode.AppendChild(contentItemsNode);
            }

            if (bufferExchangeCollectionDataNode == null)
            {
                bufferExchangeCollectionDataNode = migratedDoc.CreateElement("BufferExchangeCollectionData");
                rootNode.AppendChild(bufferExchangeCollectionDataNode);
            }

            if (callOutCollectionDataNode == null)
            {
                callOutCollectionDataNode = migratedDoc.CreateElement("CallOutCollectionData");
                rootNode.AppendChild(callOutCollectionDataNode);
            }

            System.Xml.XmlNodeList pageNodeList = pagesNode.SelectNodes("Page");

            // verbose data type nodes(like BE&Note) uses the GUID field, each of them should has one GUID.

            if (pageNodeList == null || pageNodeList.Count == 0)
            {
                // With no pages, the document comes back with only the missing collection elements
                // added.
                return migratedDoc;
            }

            foreach (System.Xml.XmlNode pageNode in pageNodeList)
            {
                // A fresh GUID attribute is written only when no GUID parses; existing GUIDs are
                // kept.
                if (Ins_InsData.TryParseGuidFromXMLNode(pageNode, out System.Guid pageGUID) == false)
                {
                    ((System.Xml.XmlElement)pageNode).SetAttribute("GUID", System.Guid.NewGuid().ToString());
                }

                System.Xml.XmlNodeList slotNodeList = pageNode.SelectNodes("Slot");
                if (slotNodeList == null || slotNodeList.Count == 0)
                {
                    continue; // No Slot nodes found, continue to next Page node.
                }

                foreach (System.Xml.XmlNode slotNode in slotNodeList)
                {
                    // Only the first Step of each slot is considered, here and in every migration
                    // pass.
                    System.Xml.XmlNode stepNode = slotNode.SelectSingleNode("Step");
                    if (stepNode == null)
                    {
                        continue;
                    }

                    //has be node with the data version lower than 2.0
                    if (Ins_InsData.TryParseGuidFromXMLNode(stepNode, out System.Guid stepNodeGUIDString) == false)
                    {
                        ((System.Xml.XmlElement)stepNode).SetAttribute("GUID", System.Guid.NewGuid().ToString());
                    }

                    // has buffer exchange item or callout item in the v1 struct, child node should have GUIDs.
                    AssignGuidToChildNodes(stepNode, k_BufferExchangeCollectionDataNodeNameV1, BufferExchangeItemData.NodeName);
                    AssignGuidToChildNodes(stepNode, k_CallOutCollectionDataNodeNameV1, CallOutItemData.NodeName);
                }
            }

            // The content pass runs first, so arrows pulled out of buffer exchange items are
            // appended to ContentItems after all slot-level elements.
            MigrateElementsFromSlotToContentItems(rootNode, "Text", "Image", "Arrow", "SizeGuide");
            MigrateBufferExchangeFromStepToBufferExchangeCollectionData(rootNode);
            MigrateCallOutFromStepToCallOutCollectionData(rootNode);

            return migratedDoc;
        }

        /// <summary>
        /// Searches the first child named parentNodeName of the given node, not of the document
        /// root. Each childNodeName element whose GUID does not parse gets a new one. A missing
        /// container or an empty one is a no-op.
        /// </summary>
        private static void AssignGuidToChildNodes(System.Xml.XmlNode rootNode, string parentNodeName, string childNodeName)
        {
            System.Xml.XmlNodeList childNodeList = rootNode.SelectSingleNode(parentNodeName)?.SelectNodes(childNodeName);
            if (childNodeList == null || childNodeList.Count == 0)
            {
                return;
            }

            foreach (System.Xml.XmlNode node in childNodeList)
            {
                if (node is System.Xml.XmlElement element)
                {
                    if (Ins_InsData.TryParseGuidFromXMLNode(node, out System.Guid _) == false)
                    {
                        element.SetAttribute("GUID", System.Guid.NewGuid().ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Moves every element with one of the given names found directly under a slot into
        /// ContentItems and tags it with a ParentGUID. The parent is the page GUID until a slot
        /// with a step is reached. From then on it is that step's GUID, for that slot and every
        /// later slot on the same page.
        /// </summary>
        static void MigrateElementsFromSlotToContentItems(System.Xml.XmlNode rootNode, params string[] elementNames)
        {
            // make sure XML contains the Content node.
            System.Xml.XmlNode contentT = rootNode.SelectSingleNode("ContentItems");
            if (contentT == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing ContentItemsNode. ContentItems");
            }

            System.Xml.XmlNodeList pageNodeList = rootNode.SelectSingleNode("Pages").SelectNodes("Page");
            if (pageNodeList == null)
            {
                return;
            }

            foreach (System.Xml.XmlNode pageNode in pageNodeList)
            {
                // The page GUID is the fallback parent for elements in slots that come before the
                // page's first step.
                if (Ins_InsData.TryParseGuidFromXMLNode(pageNode, out System.Guid lastStepGUIDString) == false)
                {
                    throw new System.Xml.XmlException("Invalid Instructions data format: Page node missing GUID attribute.");
                }

                System.Xml.XmlNodeList slotNodeList = pageNode.SelectNodes("Slot");
                if (slotNodeList == null || slotNodeList.Count == 0)
                {
                    continue; // No Slot nodes found, continue to next Page node.
                }

                foreach (System.Xml.XmlNode slotNode in slotNodeList)
                {
                    System.Xml.XmlNode stepNode = slotNode.SelectSingleNode("Step");
                    if (stepNode != null)
                    {
                        //has be node with the data version lower than 2.0
                        if (Ins_InsData.TryParseGuidFromXMLNode(stepNode, out System.Guid stepNodeGUIDString) == false)
                        {
                            throw new System.Xml.XmlException("Invalid Instructions data format: Step node missing GUID attribute.");
                        }

                        // Example: slot 1 holds step S1 and a Text, and slot 2 holds no step and
                        // an Image; both get ParentGUID S1. An element in a stepless slot before
                        // S1 gets the page GUID instead.
                        lastStepGUIDString = stepNodeGUIDString;
                    }

                    // Elements are moved name by name in the order given, so within one slot all
                    // Text elements reach ContentItems before its Images, whatever their original
                    // order.
                    foreach (var eleName in elementNames)
                    {
                        System.Xml.XmlNodeList eleNodeList = slotNode.SelectNodes(eleName);
                        if (eleNodeList == null)
                        {
                            return;
                        }

                        // Iterates over a snapshot because each element is removed from the slot
                        // inside the loop.
                        foreach (System.Xml.XmlElement node in new System.Collections.Generic.List<System.Xml.XmlElement>(eleNodeList.OfType<System.Xml.XmlElement>()))
                        {
                            node.SetAttribute("ParentGUID", lastStepGUIDString.ToString());
                            slotNode.RemoveChild(node);
                            contentT.AppendChild(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each step's first BufferExchange child, moves every buffer exchange item to the
        /// top-level collection and stamps it with the step's GUID under the cached target step
        /// attribute. It pulls the item's Arrow children into ContentItems with ParentGUID set to
        /// the item's GUID, then removes the emptied BufferExchange element.
        /// </summary>
        static void MigrateBufferExchangeFromStepToBufferExchangeCollectionData(System.Xml.XmlNode rootNode) // Migrate Buffer Exchange items from step node to the buffer exchange collection node
        {
            // BE node refactoring
            System.Xml.XmlNode bufferExchangeCollectionDataNode =
                rootNode.SelectSingleNode("BufferExchangeCollectionData");
            if (bufferExchangeCollectionDataNode == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing BufferExchangeCollectionData. BufferExchangeCollectionData.");
            }

            // make sure XML contains the Content node.
            System.Xml.XmlNode contentT = rootNode.SelectSingleNode("ContentItems");
            if (contentT == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing ContentItemsNode. ContentItems");
            }

            // Pages is known to exist because ConvertToV2 checks for it before this pass runs.
            System.Xml.XmlNodeList pageNodeList = rootNode.SelectSingleNode("Pages").SelectNodes("Page");
            if (pageNodeList == null) { return; }

            foreach (System.Xml.XmlNode pageNode in pageNodeList)
            {
                System.Xml.XmlNodeList slotNodeList = pageNode.SelectNodes("Slot");
                if (slotNodeList == null || slotNodeList.Count == 0)
                {
                    continue; // No Slot nodes found, continue to next Page node.
                }

                foreach (System.Xml.XmlNode slotNode in slotNodeList)
                {
                    System.Xml.XmlNode stepNode = slotNode.SelectSingleNode("Step");
                    if (stepNode != null)
                    {
                        //has be node with the data version lower than 2.0
                        if (Ins_InsData.TryParseGuidFromXMLNode(stepNode, out System.Guid stepNodeGUIDString) == false)
                        {
                            throw new System.Xml.XmlException("Invalid Instructions data format: Step node missing GUID attribute.");
                        }

                        System.Xml.XmlNode stepBufferExchangeCollectionDataNode = stepNode.SelectSingleNode(k_BufferExchangeCollectionDataNodeNameV1);
                        if (stepBufferExchangeCollectionDataNode != null)
                        {
                            System.Xml.XmlNodeList stepBufferExchangeNodeList = stepBufferExchangeCollectionDataNode.SelectNodes(BufferExchangeItemData.NodeName);
                            if (stepBufferExchangeNodeList == null || stepBufferExchangeNodeList.Count == 0)
                            {
                                // A BufferExchange element with no items skips the rest of this
                                // slot, so that empty element stays on the step.
                                continue;
                            }
                            foreach (System.Xml.XmlElement itemNode in new System.Collections.Generic.List<System.Xml.XmlElement>(stepBufferExchangeNodeList.OfType<System.Xml.XmlElement>()))
                            {
                                stepBufferExchangeCollectionDataNode.RemoveChild(itemNode);
                                bufferExchangeCollectionDataNode.AppendChild(itemNode);

                                if (Ins_InsData.TryParseGuidFromXMLNode(itemNode, out System.Guid itemNodeGUIDString) == false)
                                {
                                    throw new System.Xml.XmlException(
                                        "Invalid Instructions data format: BufferExchangeNode node missing GUID attribute.");
                                }

                                //BE toContent
                                itemNode.SetAttribute(BufferExchangeItemData.CachedTargetPartParentStepGUIDName,
                                    stepNodeGUIDString.ToString());

                                System.Guid bufferItemGUID = itemNodeGUIDString;
                                // Reusing this variable for the arrows does not disturb the outer
                                // loop, which enumerates its own snapshot list.
                                stepBufferExchangeNodeList = itemNode.SelectNodes("Arrow");
                                if (stepBufferExchangeNodeList != null)
                                {
                                    foreach (System.Xml.XmlElement eleNode in new System.Collections.Generic.List<System.Xml.XmlElement>(stepBufferExchangeNodeList.OfType<System.Xml.XmlElement>()))
                                    {
                                        // The V1 converter reverses this by moving content items
                                        // parented to this buffer exchange GUID back under the
                                        // item.
                                        eleNode.SetAttribute("ParentGUID", bufferItemGUID.ToString());
                                        itemNode.RemoveChild(eleNode);
                                        contentT.AppendChild(eleNode);
                                    }
                                }
                            }

                            // Only the step-level container is removed; the step keeps its other
                            // children.
                            stepNode.RemoveChild(stepBufferExchangeCollectionDataNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every callout from each step's first CallOut child into CallOutCollectionData and
        /// records the step GUID under the cached target step attribute. It then removes the
        /// emptied CallOut element.
        /// </summary>
        static void MigrateCallOutFromStepToCallOutCollectionData(System.Xml.XmlNode rootNode)
        {
            // callout refactoring
            System.Xml.XmlNode callOutCollectionDataNode = rootNode.SelectSingleNode("CallOutCollectionData");
            if (callOutCollectionDataNode == null)
            {
                throw new System.Xml.XmlException(
                    "Invalid Instructions data format: Missing CallOutCollectionData. CallOutCollectionData.");
            }

            // Pages is known to exist because ConvertToV2 checks for it before this pass runs.
            System.Xml.XmlNodeList pageNodeList = rootNode.SelectSingleNode("Pages").SelectNodes("Page");
            if (pageNodeList == null) { return; }

            foreach (System.Xml.XmlNode pageNode in pageNodeList)
            {
                System.Xml.XmlNodeList slotNodeList = pageNode.SelectNodes("Slot");
                if (slotNodeList == null || slotNodeList.Count == 0)
                {
                    continue; // No Slot nodes found, continue to next Page node.
                }

                foreach (System.Xml.XmlNode slotNode in slotNodeList)
                {
                    System.Xml.XmlNode stepNode = slotNode.SelectSingleNode("Step");
                    if (stepNode != null)
                    {
                        //has be node with the data version lower than 2.0
                        if (Ins_InsData.TryParseGuidFromXMLNode(stepNode, out System.Guid stepNodeGUIDString) == false)
                        {
                            throw new System.Xml.XmlException("Invalid Instructions data format: Step node missing GUID attribute.");
                        }

                        System.Xml.XmlNode stepCallOutCollectionDataNode = stepNode.SelectSingleNode(k_CallOutCollectionDataNodeNameV1);
                        if (stepCallOutCollectionDataNode != null)
                        {
                            System.Xml.XmlNodeList stepCallOutNodeList = stepCallOutCollectionDataNode.SelectNodes(CallOutItemData.NodeName);
                            if (stepCallOutNodeList == null || stepCallOutNodeList.Count == 0)
                            {
                                // A CallOut element with no items skips the rest of this slot and
                                // is left on the step.
                                continue;
                            }

                            foreach (System.Xml.XmlElement itemNode in new System.Collections.Generic.List<System.Xml.XmlElement>(stepCallOutNodeList.OfType<System.Xml.XmlElement>()))
                            {
                                //callout
                                itemNode.SetAttribute(CallOutItemData.CachedTargetPartParentStepGUIDName,
                                    stepNodeGUIDString.ToString());
                                stepCallOutCollectionDataNode.RemoveChild(itemNode);
                                callOutCollectionDataNode.AppendChild(itemNode);
                            }

                            stepNode.RemoveChild(stepCallOutCollectionDataNode);
                        }
                    }
                }
            }
        }
    }
}
