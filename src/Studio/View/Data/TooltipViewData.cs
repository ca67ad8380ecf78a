/*
 * Pairs tooltip text with the TooltipKey that identifies it.
 */
namespace Studio.View.Data
{
    public struct TooltipViewData
    {
        public string Text { get; set; }
        public TooltipKey Key { get; set; }
    }
}
