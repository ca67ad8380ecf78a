namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of StoredUserInfoPreference, saved as one JSON text.
    /// </summary>
    public class StoredUserInfoPreferenceData
    {
        public string Id { get; set; }
    }
}
