using System;
using Script.Supports;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A feedback request shown after a feature has been used MinUses times, at most MaxAppearances times and not again within ActivationCooldown.
    /// </summary>
    public class FeedbackNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public StudioFeatureTag FeatureTag { get; set; }
        public int MinUses { get; set; }
        public int MaxAppearances { get; set; }
        public float ShowDelay { get; set; }
        public TimeSpan ActivationCooldown { get; set; }
        public DateTime LastActivation { get; set; }
        public string Prompt { get; set; }
        public string ConfirmText { get; set; }
        public string DismissText { get; set; }
        public string ConfirmationTitle { get; set; }
        public string ConfirmationText { get; set; }
        public string ConfirmationImageUrl { get; set; }
    }
}
