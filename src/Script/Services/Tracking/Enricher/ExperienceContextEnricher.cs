/*
 * Adds one fixed experience context to every tracked event. The context is built once in the
 * constructor, capturing the environment (Development inside the Unity editor, Production
 * otherwise), the language "en" and the app version string. The same instance is returned for
 * every event, whatever event is passed in.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.Application.Services.Info;
using Studio.Application.Services.StudioSnowplowTracking.Enricher;
using Studio.Snowplow.Tracking;
using Studio.Snowplow.Tracking.DataModels;

namespace Script.Services.Tracking.Enricher
{
    public class ExperienceContextEnricher : ITrackingContextEnricher
    {
        private readonly ExperienceContext _experienceContext;
        private readonly IAppVersionService _appVersionService;

        public ExperienceContextEnricher(IAppVersionService appVersionService)
        {
            _appVersionService = appVersionService;
            _experienceContext = BuildExperienceContext();
        }

        public List<ITrackingContext> GetAdditionalContexts(ITrackingContext trackedContext)
        {
            return new List<ITrackingContext>
            {
                _experienceContext
            };
        }
        
        private ExperienceContext BuildExperienceContext()
        {
            var environment = UnityEngine.Application.isEditor ? ExperienceContext.Environment.Development : ExperienceContext.Environment.Production;
            return new ExperienceContext(environment, "en", _appVersionService.AppVersion.ToString());
        }
    }
}
