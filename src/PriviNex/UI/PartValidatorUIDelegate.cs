namespace PriviNex.UI
{
    /// <summary>
    /// Raised by a color validator part row with the row itself.
    /// </summary>
    public delegate void PartValidatorUIDelegate(ColorValidatorPartUIBehaviour partUI);
}
