/*
 * Registers the appearance preference object in the Zenject container and creates an eagerly built
 * PreferenceManager for AppearancePreferencesData. InstallBindings first binds the object's
 * interfaces to the supplied instance, unless IAppearancePreferences is already bound. It then
 * builds a comma-separated migrator for the older "Appearance" entry out of seven per-field
 * converters. Finally it hands both the object and that migrator to the manager as constructor
 * arguments.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;
using UnityEngine;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    /// <summary>
    /// The first generic argument is the value a caller passes to Install; the reader is not listed
    /// there, so the container resolves it when it builds the installer.
    /// </summary>
    public class AppearancePreferencesInstaller : Installer<IAppearancePreferences, AppearancePreferencesInstaller>
    {
        private readonly IAppearancePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        /// <summary>
        /// Name of the older stored entry the migrator reads through the reader; changing it points
        /// migration at a different stored value.
        /// </summary>
        private const string k_AppearanceOldKey = "Appearance";
    
        public AppearancePreferencesInstaller(IAppearancePreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // Skipped when the interface already has a binding, so an earlier registration is not
            // duplicated, which would make a single resolve ambiguous.
            if (!Container.HasBinding<IAppearancePreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // Each entry parses one text piece into a typed value and writes one field through a
            // ref setter, so the write reaches the caller's data even if it is a struct. The list
            // goes over in this order with the "," separator; if pieces are matched by position,
            // reordering entries would send values to the wrong fields.
            var migrators = new List<IStringValueMigrator<AppearancePreferencesData>>
            {    
                new StringToColorMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, Color value) => data.BackGroundColor = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.OutlineEdge = value),
                new StringToIntMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, int value) => data.RenderingQuality = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.DuplexGround = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.UseMaxFrameRate60 = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.ShowOriginIndicator = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.UseLargeGizmo = value),
            };
            
            IPreferenceMigrator<AppearancePreferencesData> migrator = new SeparatedValuePreferenceMigrator<AppearancePreferencesData>(",", k_AppearanceOldKey, migrators, _preferenceReader);
            // NonLazy builds the manager when the container starts instead of on first request;
            // WithArguments supplies the object and migrator for constructor parameters the
            // container would not fill itself.
            Container
                .BindInterfacesTo<PreferenceManager<AppearancePreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, migrator)
                .NonLazy();
        }
    }
}
