/*
 * Serialises a WantedList to the same INVENTORY, ITEM, ITEMTYPE, ITEMID, COLOR and MINQTY layout
 * that WantedListXmlReader reads, tab-indented and without an XML declaration. WriteAsync writes
 * the whole document and then flushes. Dispose disposes only the XmlWriter. CloseOutput keeps its
 * default of false, so the TextWriter stays open for the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Application.Utility
{
    public class WantedListXmlWriter : IDisposable
    {
        public WantedListXmlWriter(TextWriter textWriter)
        {
            // Async must be true, or the XmlWriter methods ending in Async throw.
            var xmlWriterSettings = new XmlWriterSettings
            {
                Async = true,
                Encoding = Encoding.UTF8,
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = true
            };

            _xmlWriter = XmlWriter.Create(textWriter, xmlWriterSettings);
        }

        public async UniTask WriteAsync(WantedList wantedList)
        {
            await _xmlWriter.WriteStartElementAsync(null, "INVENTORY", null);

            foreach (var part in wantedList.Items)
            {
                await _xmlWriter.WriteStartElementAsync(null, "ITEM", null);

                await _xmlWriter.WriteStartElementAsync(null, "ITEMTYPE", null);
                await _xmlWriter.WriteStringAsync(part.ItemType.Letter());
                await _xmlWriter.WriteEndElementAsync();

                await _xmlWriter.WriteStartElementAsync(null, "ITEMID", null);
                await _xmlWriter.WriteStringAsync(part.ItemNumber);
                await _xmlWriter.WriteEndElementAsync();

                await _xmlWriter.WriteStartElementAsync(null, "COLOR", null);
                // Synchronous WriteValue between the async calls; a ColorId of 11 is written as
                // <COLOR>11</COLOR>.
                _xmlWriter.WriteValue(part.ColorId);
                await _xmlWriter.WriteEndElementAsync();

                await _xmlWriter.WriteStartElementAsync(null, "MINQTY", null);
                _xmlWriter.WriteValue(part.Quantity);
                await _xmlWriter.WriteEndElementAsync();

                await _xmlWriter.WriteEndElementAsync();
            }

            await _xmlWriter.WriteEndElementAsync();

            // Pushes buffered output into the TextWriter; without it the text may not be there
            // when WriteAsync returns.
            await _xmlWriter.FlushAsync();
        }

        public void Dispose()
        {
            _xmlWriter.Dispose();
        }

        private readonly XmlWriter _xmlWriter;
    }
}
