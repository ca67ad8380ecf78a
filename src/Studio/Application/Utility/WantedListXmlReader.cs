/*
 * Parses XML with an INVENTORY root whose ITEM children hold ITEMTYPE, ITEMID, COLOR and MINQTY,
 * producing a WantedList of WantedItem records. Read loads the whole document from the TextReader
 * given at construction. It throws on structural or required-field errors, so it never returns a
 * partial list. Dispose also disposes that TextReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Studio.DataModel.BackendData;

namespace Studio.Application.Utility
{
    public class WantedListXmlReader : IDisposable
    {
        public WantedListXmlReader(TextReader textReader, int defaultBlColorCode = int.MinValue)
        {
            _textReader = textReader;
            _defaultBlColorCode = defaultBlColorCode;
        }

        public WantedList Read()
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the document
            // loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_textReader);

            var partsNode = xmlDoc.SelectSingleNode("INVENTORY")?.SelectNodes("ITEM");
            // The result is null only when there is no INVENTORY root; a root with no ITEM
            // children gives an empty list.
            if (partsNode == null)
            {
                throw new Exception("XML format error: Missing inventory or item elements.");
            }

            var items = new List<WantedItem>();

            for (var i = 0; i < partsNode.Count; i++)
            {
                var itemNode = partsNode[i];
                if (itemNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                var itemTypeLetter = itemNode.SelectSingleNode("ITEMTYPE")?.InnerText;
                var itemNumber = itemNode.SelectSingleNode("ITEMID")?.InnerText;
                var colorIdInnerText = itemNode.SelectSingleNode("COLOR")?.InnerText;
                var minQuantity = itemNode.SelectSingleNode("MINQTY")?.InnerText;


                // COLOR is optional, but type, number and quantity must be present and non-empty.
                if (string.IsNullOrEmpty(itemTypeLetter) || string.IsNullOrEmpty(itemNumber) || string.IsNullOrEmpty(minQuantity))
                {
                    throw new Exception("XML format error: Missing required elements.");
                }

                if (!int.TryParse(minQuantity, out var quantity))
                {
                    throw new Exception($"XML format error: Invalid quantity '{minQuantity}'.");
                }

                // Only the first character of ITEMTYPE is used; "PART" would be read as 'P'.
                var itemType = ItemTypeExtension.FromLetter(itemTypeLetter[0]);
                // An absent or non-integer COLOR, e.g. "abc", takes the constructor's default,
                // which is int.MinValue unless a value was passed.
                var colorId = !string.IsNullOrEmpty(colorIdInnerText) && int.TryParse(colorIdInnerText, out var predefinedColorId)
                    ? predefinedColorId
                    : _defaultBlColorCode;

                items.Add(new WantedItem
                {
                    ItemNumber = itemNumber,
                    ItemType = itemType,
                    ColorId = colorId,
                    Quantity = quantity
                });
            }

            return new WantedList
            {
                Items = items
            };
        }

        public void Dispose()
        {
            _textReader.Dispose();
        }

        private readonly int _defaultBlColorCode;
        private readonly TextReader _textReader;
    }
}
