namespace Studio.Connectivity
{
    /// <summary>
    /// One job of a ProcessWorkQueue: its name and the data the work is done on.
    /// </summary>
    public class ProcessData
    {
        public string JobName { get; }

        public object CustomData { get; }

        public ProcessData(string jobName, object customData)
        {
            JobName = jobName;
            CustomData = customData;
        }
    }
}
