/*
 * Defines the numeric tracking codes for reported events, and a plain struct that carries one code
 * as an int with three string arguments.
 */
namespace Script.PriviNex.Analytics
{
    public enum EventCodeForTracking
    {
        /// <summary>
        /// The values are explicit and not contiguous, so changing one changes the code reported
        /// for that event.
        /// </summary>
        Studio_Launch = 10000,
        Studio_Fail = 10002,
        Custom = 10003,
        Login = 10004,
        UploadMoc = 10005,
        AddToWantedList = 10006,
        RenderImage = 10007,
        BuildTogether = 10035,
        Sculpture = 10036,
        Feature = 10037,

        // The names the reporting code uses for the codes above.
        AppLaunched = Studio_Launch,
        /// <summary>
        /// AppCrash and AppExceptionLog both equal 10002, so the code alone can't tell a crash from
        /// an exception log.
        /// </summary>
        AppCrash = Studio_Fail,
        AppExceptionLog = Studio_Fail,
        UserLoggedIn = Login,
        BLInsUploadAttempt = UploadMoc,
        EnvironmentRenderImage = RenderImage,
        StartBuildTogetherSession = BuildTogether,
        StudioSendSculpture = Sculpture,
        FeatureUsage = Feature
    }

    public struct PriviNexTrackedActivityEvent
    {
        // Use EventCode to identify event
        public int EventCode;

        public string StrArg1;
        public string StrArg2;
        public string StrArg3;
    }
}
