using Studio.Application.Services.Backend;
using Studio.UI.Handler;
using UnityEngine;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// Opens links for Studio
    /// </summary>
    public class StudioLinkHandler : ILinkHandler
    {
        private readonly IExternalEndPointsMapService _externalEndPointsMapService;

        public StudioLinkHandler(IExternalEndPointsMapService externalEndPointsMapService)
        {
            _externalEndPointsMapService = externalEndPointsMapService;
        }
        
        /// <summary>
        /// Translate the input into a usable url that will point to studio
        /// </summary>
        public void OpenLink(string link)
        {
            // check if link should be substituted with another link
            if (_externalEndPointsMapService.TryGetRedirectUriString(link, out var remappedUrl))
            {
                // Links with a redirect mapping are swapped for the mapped URL; all others open
                // unchanged.
                link = remappedUrl;
            }
            
            UnityEngine.Application.OpenURL(link);
        }
    }
}
