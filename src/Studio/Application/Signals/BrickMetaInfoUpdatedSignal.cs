/*
 * Immutable holder for an item number string and a price flag, both fixed by the constructor.
 */
namespace Studio.Application.Signals
{
    public class BrickMetaInfoUpdatedSignal
    {
        public BrickMetaInfoUpdatedSignal(string blItemNo, bool isPrice)
        {
            BLItemNo = blItemNo;
            IsPrice = isPrice;
        }

        public string BLItemNo { get; }

        public bool IsPrice { get; }
    }
}
