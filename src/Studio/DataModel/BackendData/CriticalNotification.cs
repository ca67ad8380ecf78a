namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A notice from the back end shown at start-up (service problems, required updates).
    /// </summary>
    public class CriticalNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
        public string ConfirmText { get; set; }
        public bool EnableDismiss { get; set; }
        public string DismissText { get; set; }
        public bool EnableUpdate { get; set; }
        public string UpdateText { get; set; }
        public string LinkTitle { get; set; }
        public string LinkUrl { get; set; }
    }
}
