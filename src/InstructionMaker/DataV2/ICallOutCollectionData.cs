using System;
using System.Collections.Generic;
using Script.InstructionMaker.DataV2;

namespace InstructionMaker.DataV2
{
    /// <summary>
    /// Callouts of an instruction, keyed by the UID of the part they point at.
    /// </summary>
    public interface ICallOutCollectionData : IXMLInitializable, IXMLWritable
    {
        event Action OnCallOutDataChanged;

        ICollection<CallOutItemData> AllCallOutItemData { get; }

        void AddItemData(string partUID, CallOutItemData itemData);

        void RemoveItemData(string partUID);

        void RemoveItemData(List<string> partUidList);

        bool TryGetItemDataForPart(string partUID, out CallOutItemData itemData);

        /// <summary>
        /// Moves callouts of the old format, kept per step, to their parts.
        /// </summary>
        void TryMigrateV1CalloutDataIfNeeded(List<Ins_SerializedLDrawStep> serializedLDrawStepList);
    }
}
