/*
 * Editor-created asset that holds the low-FPS threshold (default 30) and the averaging window in
 * milliseconds (default 1000). FPSMonitoringService reads both once, in its constructor.
 */
using UnityEngine;

namespace Studio.Application.Analytics.FPSReporting
{
    [CreateAssetMenu(fileName = "FPSMonitoringServiceConfig", menuName = "Studio/Config/FPSMonitoringServiceConfig")]
    public class FPSMonitoringServiceConfig : ScriptableObject
    {
        [Header("FPS Monitoring Conditions")]
        [Tooltip("FPS threshold for Low FPS")]
        public int LowFPSThreshold = 30;
        [Tooltip("Average FPS calculated for the last milliseconds")]
        public int MillisecondsToCalculateAverageFPS = 1000;
    }
}
