/*
 * Keeps one origin indicator, created by the factory in the constructor, shown or hidden according
 * to the ShowOriginIndicator appearance preference. The constructor applies the current value,
 * Initialize subscribes to later changes, and Dispose unsubscribes.
 */
using System;
using Studio.Application.Preferences;
using Studio.Presentation.World;
using Zenject;

namespace Studio.Presentation.Services
{
    public class OriginIndicatorService : IInitializable, IDisposable
    {
        private readonly IOriginIndicator _originIndicator;
        private readonly IAppearancePreferences _preferences;

        
        public OriginIndicatorService(IOriginIndicator.Factory originIndicatorFactory,
                                      IAppearancePreferences preferences)
        {
            _originIndicator = originIndicatorFactory.Create();
            _preferences = preferences;

            _originIndicator.Enabled = _preferences.ShowOriginIndicator.Value;
        }
        
        public void Initialize()
        {
            _preferences.ShowOriginIndicator.ValueChanged += AppearancePreferences_ShowOriginIndicatorChanged;
        }

        public void Dispose()
        {
            _preferences.ShowOriginIndicator.ValueChanged -= AppearancePreferences_ShowOriginIndicatorChanged;
        }

        private void AppearancePreferences_ShowOriginIndicatorChanged(bool previousValue, bool newValue)
        {
            // Only the new value is used; the previous value passed by the event is ignored.
            _originIndicator.Enabled = newValue;
        }
    }
}
