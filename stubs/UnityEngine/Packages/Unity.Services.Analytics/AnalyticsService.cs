// Stand-in for the engine's Unity.Services.Analytics package (IAnalyticsService, AnalyticsService), written from the program's calls.
using System;

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();

        void StopDataCollection();

        void RequestDataDeletion();

        void Flush();

        string GetAnalyticsUserID();
    }

    /// <summary>
    /// Local analytics: it keeps the collection state and a per-run user id, and sends nothing.
    /// Flush has no buffer to send; a deletion request stops collection and forgets the user id.
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        private static readonly AnalyticsService s_Instance = new AnalyticsService();

        private string _userId = Guid.NewGuid().ToString("N");

        public static IAnalyticsService Instance => s_Instance;

        public bool IsCollecting { get; private set; }

        public void StartDataCollection()
        {
            IsCollecting = true;
        }

        public void StopDataCollection()
        {
            IsCollecting = false;
        }

        public void RequestDataDeletion()
        {
            IsCollecting = false;
            _userId = Guid.NewGuid().ToString("N");
        }

        public void Flush()
        {
        }

        public string GetAnalyticsUserID()
        {
            return _userId;
        }
    }
}
