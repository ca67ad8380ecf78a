using System;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// 필요시 Reference identity를 GUID로 수행해야 하는 데이터의 베이스입니다.
    /// </summary>
    public class GUIDBasedItemDataBase : IGUIDBasedItemData
    {
        /// <summary>
        /// The GUID can only be changed by subclasses.
        /// </summary>
        public Guid GUID { get; protected set; } = Guid.NewGuid();
    }
}
