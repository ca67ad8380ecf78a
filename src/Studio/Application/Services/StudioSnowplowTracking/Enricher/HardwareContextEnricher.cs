/*
 * Supplies analytics events with a desktop hardware description made of OS family, OS name, 64-bit
 * flag, device model and processor count. The context is built once when the enricher is
 * constructed and returned for every tracked event. On mobile platforms nothing is built, so no
 * context is added.
 */
using Environment = System.Environment;
using System;
using System.Collections.Generic;
using Studio.Snowplow.Tracking;
using Studio.Snowplow.Tracking.DataModels;
using UnityEngine;
using SystemInfo = UnityEngine.Device.SystemInfo;

namespace Studio.Application.Services.StudioSnowplowTracking.Enricher
{
    /// <summary>
    /// Attaches a desktop hardware context to all non-mobile platforms.
    /// </summary>
    public class HardwareContextEnricher: ITrackingContextEnricher
    {
        private readonly ITrackingContext _hardwareContext;

        public HardwareContextEnricher()
        {
            _hardwareContext = BuildHardwareContext();
        }

        public List<ITrackingContext> GetAdditionalContexts(ITrackingContext trackedContext)
        {
            // A null context, which happens only on mobile, gives an empty list rather than null.
            if (_hardwareContext == null)
            {
                return new List<ITrackingContext>();
            }
            
            // The same context object is shared by every call.
            return new List<ITrackingContext> { _hardwareContext };
        }

        private static ITrackingContext BuildHardwareContext()
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                //Phone context is not yet supported
                return null;
            }

            return new DesktopContext(
                SystemInfo.operatingSystemFamily.ToString(),
                SystemInfo.operatingSystem,
                null,
                Environment.Is64BitOperatingSystem,
                null,
                SystemInfo.deviceModel,
                SystemInfo.processorCount);
        }
    }
}
