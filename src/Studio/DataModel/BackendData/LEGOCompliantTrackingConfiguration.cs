namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Where to ask which countries allow tracking, and the client address the back end saw.
    /// </summary>
    public class LEGOCompliantTrackingConfiguration
    {
        public string AllowedCountriesEndpoint { get; set; }
        public string ClientIpAddress { get; set; }
    }
}
