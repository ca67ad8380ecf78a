/*
 * XML-loadable and XML-writable store of BufferExchangeItemData, looked up by a part UID string,
 * with add, remove and a Try-style lookup.
 */
namespace Script.InstructionMaker.DataV2
{
    public interface IBufferExchangeCollectionData : IXMLInitializable, IXMLWritable
    {
        public const string NodeName = "BufferExchangeCollectionData";

        void RemoveItemData(string partUid, BufferExchangeItemData itemData);

        void AddItemData(string partUid, BufferExchangeItemData itemData);

        bool TryGetItemDataForPart(string partUid, out BufferExchangeItemData itemData);
    }
}
