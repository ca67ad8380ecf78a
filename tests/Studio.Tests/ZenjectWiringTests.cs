/*
 * Runs real installers against a bare DiContainer and checks their bindings and lifecycle
 * behaviour. One test seeds an in-memory preference store with an old-format value, installs the
 * early-access preferences and checks migration and saving. The other checks that bindings made
 * with WhenFeatureFlag match the flags an installer bound.
 */
using System.Collections.Generic;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.Startup.PreferenceInstallers;
using Studio.Startup.ScriptableObjectInstallers;
using Studio.Startup.Utility;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// Runs the program's installers into a container, as the startup contexts do, and checks what
    /// they bind.
    /// </summary>
    public class ZenjectWiringTests
    {
        [Fact]
        public void EarlyAccessPreferencesInstaller_BindsAManagerThatMigratesTheOldKeyAndSavesOnDispose()
        {
            var store = new MemoryPreferenceStore();
            // Old format: two comma-separated fields, of which only the second, "false", affects
            // the outcome.
            store.Write("EarlyAccessConfig", "ignored,false");
            var container = new DiContainer();
            container.BindInterfacesTo<MemoryPreferenceStore>().FromInstance(store).AsSingle();
            container.BindInterfacesTo<JsonPreferenceSerializer>().AsSingle();
            var preferences = new EarlyAccessPreferencesStub();

            EarlyAccessPreferencesInstaller.Install(container, preferences);
            // ResolveRoots builds the bound objects before the initialize and dispose steps run.
            container.ResolveRoots();
            // The migration must already be applied when Initialize returns, because the
            // assertions that follow check it directly.
            new InitializableManager(container).Initialize();

            Assert.Same(preferences, container.Resolve<IEarlyAccessPreferences>());
            // The old second field "false" (feedback hidden) turns into a shown banner.
            Assert.True(preferences.Data.ShowFeedbackBanner);

            var disposables = new DisposableManager(container);
            disposables.Initialize();
            disposables.Dispose();
            // The exact JSON pins the property name and value written under the stub's key during
            // disposal.
            Assert.Equal("{\"ShowFeedbackBanner\":true}", store.Read(preferences.Key));
        }

        [Fact]
        public void WhenFeatureFlag_AnswersWithTheBindingThatMatchesTheFlagsTheInstallerBound()
        {
            var container = new DiContainer();
            var installer = ScriptableObject.CreateInstance<FeatureFlagScriptableObjectInstaller>();
            installer.FeatureFlagsDefault = new FeatureFlags(OptionalFeature.Mosaic);
            // Inject fills the installer's injected members before InstallBindings runs.
            container.Inject(installer);
            installer.InstallBindings();

            container.Bind<string>().FromInstance("mosaic on").WhenFeatureFlag(OptionalFeature.Mosaic, true);
            container.Bind<string>().FromInstance("mosaic off").WhenFeatureFlag(OptionalFeature.Mosaic, false);

            // Exactly one of the two conditional bindings may match, because a Resolve with two
            // candidates would throw.
            Assert.Equal("mosaic on", container.Resolve<string>());
        }

        private sealed class MemoryPreferenceStore : IPreferenceReader, IPreferenceWriter
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            /// <summary>
            /// A missing key reads as null rather than throwing.
            /// </summary>
            public string Read(string key) => _values.TryGetValue(key, out var value) ? value : null;

            public void Write(string key, string contents) => _values[key] = contents;

            public void Delete(string key) => _values.Remove(key);
        }

        private sealed class EarlyAccessPreferencesStub : IEarlyAccessPreferences
        {
            public IPreference<bool> ShowFeedbackBanner => null;

            public EarlyAccessPreferencesData Data { get; set; } = new EarlyAccessPreferencesData();

            /// <summary>
            /// Each read returns a new default instance, so changing one cannot affect another.
            /// </summary>
            public EarlyAccessPreferencesData DefaultData => new EarlyAccessPreferencesData();

            public string Key => "Test.EarlyAccessPreferences";
        }
    }
}
