using Studio.DataModel.BackendData;

namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// A wanted list upload: whether it succeeded and the mode it was added in.
    /// </summary>
    public class AddToWantedListAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.AddToWantedList;

        public string EventName => "AddToWantedList";

        public object EventPayload { get; }

        public AddToWantedListAnalyticsEvent(bool success, AddToWantedListMode mode)
        {
            EventPayload = new { success, mode = mode.ToString() };
        }
    }
}
