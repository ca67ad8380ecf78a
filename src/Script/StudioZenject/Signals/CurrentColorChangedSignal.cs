namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// Signal that fires when the user changes the current active LEGO colour.
    /// </summary>
    public class CurrentColorChangedSignal
    {
        /// <summary>
        /// The colour is identified by its LDraw code, not by an index.
        /// </summary>
        public int LDrawColorCode { get; }

        public CurrentColorChangedSignal(int ldrawColorCode) => LDrawColorCode = ldrawColorCode;
    }
}
