/*
 * Item that exposes a read-only Guid, with GuidString as a shared label.
 */
using System;

namespace Script.InstructionMaker.DataV2
{
    public interface IGUIDBasedItemData
    {
        public const string GuidString = "GUID";

        Guid GUID { get; }
    }
}
