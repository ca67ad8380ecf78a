namespace Studio.DataModel.Info
{
    /// <summary>
    /// Progress of a long task: ProgressValue steps done out of Total, with a message to show.
    /// </summary>
    public class BasicProgressData
    {
        public long Total { get; set; }
        public long ProgressValue { get; set; }
        public string Text { get; set; }

        public BasicProgressData(long total, long progressValue, string text)
        {
            Total = total;
            ProgressValue = progressValue;
            Text = text;
        }
    }
}
