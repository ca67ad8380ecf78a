namespace Ins_StyleHelper
{
    /// <summary>
    /// Length units of the page design; the page setup tabs and the unit pop-up list them in this order.
    /// </summary>
    public enum LengthUnitT
    {
        Inches,
        Millimeters,
        Pixels
    }
}
