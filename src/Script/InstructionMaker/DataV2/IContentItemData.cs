/*
 * GUID-identified, XML-serializable content item with a settable parent Guid.
 */
using System;

namespace Script.InstructionMaker.DataV2
{
    public interface IContentItemData : IGUIDBasedItemData, IXMLInitializable, IXMLWritable
    {
        public const string ParentGUIDString = "ParentGUID";

        Guid ParentGUID { get; set; }
    }
}
