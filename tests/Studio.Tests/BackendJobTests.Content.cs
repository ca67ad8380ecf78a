/*
 * These tests run the start's back-end steps and the services behind them against the class's
 * shared container, back-end address _url and data folder _folder. Each test builds the service it
 * needs by hand, giving it the container's APIs, request client and file system, runs it to the
 * end through WaitFor, and then checks files on disk or returned values. Some tests change what
 * the back end serves by rewriting its files under _folder/backend before the call. The small
 * classes at the end give the services fixed part lookups, a fixed app version and system, no
 * patch info, and a notice UI that only records what it is asked to show.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Cysharp.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.DataManagement;
using Studio.Application.Utility;
using Studio.BFF.API;
using Studio.BFF.API.Extension;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Studio.Common.Path;
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using Studio.Startup.Initialization;
using Studio.Startup.Initialization.Steps;
using Studio.Startup.Services;
using Studio.Startup.StaticInstallers;
using UnityEngine;
using Xunit;
using Zenject;
using StudioPath = Studio.Application.Configuration.Path.StudioPath;
using static Studio.Tests.EngineScene;

namespace Studio.Tests
{
    /// <summary>
    /// The start's back-end steps and the wanted-list upload, in the same container and back end.
    /// </summary>
    public sealed partial class BackendJobTests
    {
        /// <summary>The signed-in user's wanted list is kept by the back end at the address the program opens.</summary>
        [Fact]
        public void SignedInUsersWantedListIsUploadedAndItsPageListsTheParts()
        {
            // Signing in comes first so the upload is made as a signed-in user. OpenURL is passed
            // in as the way to open the sign-in page, and the login may take up to twenty seconds.
            WaitFor(() => _container.Resolve<IBffLoginService>().LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));
            var wantedList = new WantedList { Name = "house" };
            wantedList.Items.Add(new WantedItem { ItemNumber = "sbrick2x2", ItemType = Script.DataModels.ItemType.Part, ColorId = 2, Quantity = 3 });

            var url = WaitFor(() => _container.Resolve<IWantedListUploadService>().UploadWantedListAsync(wantedList));

            using var client = new HttpClient();
            // The page holds the list's JSON HTML-encoded. Decoding it first lets the assertions
            // look for plain quotes.
            var page = System.Net.WebUtility.HtmlDecode(client.GetStringAsync(url).Result);
            Assert.StartsWith(_url + "/wanted/", url);
            Assert.Contains("\"name\":\"house\"", page);
            Assert.Contains("{\"itemNumber\":\"sbrick2x2\",\"itemType\":\"Part\",\"colorId\":2,\"quantity\":3}", page);
        }

        /// <summary>A deprecated API status shows the unsupported-version notice, which cannot be dismissed.</summary>
        [Fact]
        public void DeprecatedApiStatusShowsTheUnsupportedVersionNotice()
        {
            // The status the back end serves is changed on disk before the step asks for it. The
            // rest of the content file is kept, because only its "status" node is replaced.
            var contentFile = Path.Combine(_folder, "backend", "content.json");
            var content = JsonNode.Parse(File.ReadAllText(contentFile));
            content["status"] = new JsonObject { ["status"] = "Deprecated", ["sunsetDate"] = "2027-01-31T00:00:00Z" };
            File.WriteAllText(contentFile, content.ToJsonString());
            var statusStep = new LoadBackendAPIStatusStep(_container.Resolve<IStatusAPI>());
            var notices = new RecordingNotices();

            WaitFor(async () =>
            {
                await statusStep.ExecuteAsync(CancellationToken.None);
                await new CheckAndShowAPIStatusPopupStep(statusStep, new NoPatch(), notices).ExecuteAsync(CancellationToken.None);
                return 0;
            });

            var notice = Assert.Single(notices.Shown);
            Assert.Equal("Unsupported Studio Version", notice.Title);
            // The sunset date is expected in the current culture's short date format, so the check
            // holds in any locale.
            Assert.Contains(new DateTime(2027, 1, 31).ToShortDateString(), notice.Content);
            // A deprecated status must not offer a way to close the notice.
            Assert.False(notice.EnableDismiss);
        }

        /// <summary>The active contest's palette is downloaded, one no longer active is removed.</summary>
        [Fact]
        public void ActiveContestPaletteIsDownloadedAndAnEndedOneRemoved()
        {
            var appDirectory = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            var contestFolder = Path.Combine(_folder, "contests");
            var palettes = Directory.CreateDirectory(Path.Combine(contestFolder, "palettes")).FullName;
            File.WriteAllText(Path.Combine(palettes, "Old contest"), "~ Old contest\n-1\n-1\n");
            var fileSystem = _container.Resolve<IFileSystemService>();
            var service = new ContestPaletteUpdateService(_url + "/ContestInfoServerURL", contestFolder,
                new NetworkFileService(new StudioPath.AppDirectory(appDirectory), _container.Resolve<IRequestClient>(), fileSystem), fileSystem);

            WaitFor(async () =>
            {
                await service.UpdateContestPaletteAsync(CancellationToken.None);
                return 0;
            });

            // Only the active contest's file remains: the old palette was deleted and the new one
            // was written.
            Assert.Equal(new[] { "Spring contest" }, Directory.GetFiles(palettes).Select(Path.GetFileName));
            Assert.Equal("~ Spring contest", File.ReadLines(Path.Combine(palettes, "Spring contest")).First());
        }

        /// <summary>A contest list the server sends broken (an error page, not JSON) leaves the palettes already downloaded.</summary>
        [Fact]
        public void BrokenContestListLeavesTheDownloadedPalettes()
        {
            var appDirectory = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            var contestFolder = Path.Combine(_folder, "contests");
            var fileSystem = _container.Resolve<IFileSystemService>();
            var service = new ContestPaletteUpdateService(_url + "/ContestInfoServerURL", contestFolder,
                new NetworkFileService(new StudioPath.AppDirectory(appDirectory), _container.Resolve<IRequestClient>(), fileSystem), fileSystem);
            // A first, successful run downloads the active contest's palette, so there is
            // something the broken run could remove.
            WaitFor(async () =>
            {
                await service.UpdateContestPaletteAsync(CancellationToken.None);
                return 0;
            });
            // The contest list is replaced with an HTML error page, which cannot be read as JSON.
            File.WriteAllText(Path.Combine(_folder, "backend", "Contests", "ContestInfo.json"), "<html>Service Unavailable</html>");

            WaitFor(async () =>
            {
                await service.UpdateContestPaletteAsync(CancellationToken.None);
                return 0;
            });

            // After the failed second run the palette from the first run must still be there, with
            // no extra files.
            Assert.Equal(new[] { "Spring contest" }, Directory.GetFiles(Path.Combine(contestFolder, "palettes")).Select(Path.GetFileName));
        }

        /// <summary>
        /// The back end's feedback prompt for the palette search is ready to show once the search
        /// reaches its uses (one kept from an earlier session, one now).
        /// </summary>
        [Fact]
        public void FeedbackPromptIsReadyAfterThePaletteSearchReachesItsUses()
        {
            var preferences = ScriptableObject.CreateInstance<Studio.Application.Preferences.FeedbackNotificationPreferences>();
            // One use is stored as if an earlier session had used the search once, so one more
            // activation reaches the needed number of uses.
            preferences.SetFeatureUsesForFeedbackNotification("search-feedback", 1);
            var signalBus = _container.Resolve<SignalBus>();
            var service = new FeedbackNotificationService(new Release(), new Windows(), _container.Resolve<IContentAPI>(), preferences, null, signalBus);
            var shown = new UniTaskCompletionSource<FeedbackNotification>();
            // The handler is attached before Initialize so a notice that becomes ready during
            // start-up is not missed. TrySetResult keeps only the first notice.
            service.NotificationReadyToShow += notification => shown.TrySetResult(notification);
            service.Initialize();

            signalBus.Fire(new Studio.Application.Signals.FeatureTagActivatedSignal(Script.Supports.StudioFeatureTag.PaletteSearch));

            var prompt = WaitFor(() => shown.Task);
            // The stored count goes from 1 to 2, so the activation was counted as well as
            // triggering the prompt.
            Assert.Equal(("How was the part search?", 2), (prompt.Title, preferences.GetFeatureUsesForFeedbackNotification("search-feedback")));
            // Dispose ends the service's signal subscription so it does not outlive the test.
            service.Dispose();
        }

        /// <summary>A newer replacement-data version on the download server is fetched and unpacked.</summary>
        [Fact]
        public void NewerReplaceInfoIsDownloadedAndUnpacked()
        {
            var appDirectory = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            // The app directory is given the download server's address under the test back end
            // before the file service is built.
            File.WriteAllText(Path.Combine(appDirectory, "TestServer2.txt"), _url + "/Studio2.0");
            var replaceInfo = Path.Combine(_folder, "replace");
            var fileSystem = _container.Resolve<IFileSystemService>();
            var service = new ReplaceInfoUpdateService(new NetworkFileService(new StudioPath.AppDirectory(appDirectory), _container.Resolve<IRequestClient>(), fileSystem),
                fileSystem, new StudioPath.ReplaceInfoDirectory(replaceInfo), new StudioPath.AppDirectory(appDirectory));

            // The check has to find a newer version first, because the download step is asked for
            // after it.
            Assert.True(WaitFor(() => service.CheckNewUpdateAsync()));
            Assert.True(WaitFor(() => service.DownloadAndApplyNewUpdateAsync(CancellationToken.None)));

            // Version 3 is the last line of the unpacked version file, and the data file was
            // unpacked next to it.
            Assert.Equal("3", File.ReadLines(Path.Combine(replaceInfo, "version.txt")).Last().Trim());
            Assert.True(File.Exists(Path.Combine(replaceInfo, "data", "brick2x2.dat")));
            // With version 3 in place, a second check finds nothing newer.
            Assert.False(WaitFor(() => service.CheckNewUpdateAsync()));
        }

        /// <summary>The survey addresses of the download server's NPS config keep their case.</summary>
        [Fact]
        public void SurveyAddressesOfTheServersNpsConfigKeepTheirCase()
        {
            var appDirectory = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            File.WriteAllText(Path.Combine(appDirectory, "TestServer2.txt"), _url + "/Studio2.0");
            var network = new NetworkFileService(new StudioPath.AppDirectory(appDirectory), _container.Resolve<IRequestClient>(), _container.Resolve<IFileSystemService>());

            var config = new Studio.Application.Configuration.NPSSurveyConfig("", network);

            // The survey URL must keep the capital letter in "Survey", and the holding-back time
            // must be read as 30 days.
            Assert.Equal((30, _url + "/pages/Survey?from=studio"), (config.HoldingBackTimeInDays, config.URLLogIn));
        }

        /// <summary>The back end's critical notice is shown until it is dismissed, then no more.</summary>
        [Fact]
        public void DismissedCriticalNoticeIsNotShownAgain()
        {
            var preferences = ScriptableObject.CreateInstance<Studio.Application.Preferences.CriticalNotificationPreferences>();
            var service = new CriticalNotificationService(preferences, _container.Resolve<IContentAPI>(), new Release(), new Windows());

            var notice = Assert.Single(WaitFor(() => service.LoadCriticalNotificationsAsync()));
            service.DismissCriticalNotification(notice);

            Assert.Equal(("Planned maintenance", true), (notice.Title, notice.EnableDismiss));
            Assert.Empty(WaitFor(() => service.LoadCriticalNotificationsAsync()));
        }

        /// <summary>The launch is tracked through the program's analytics installer and reaches the back end's collector.</summary>
        [Fact]
        public void LaunchIsTrackedAtTheBackEndsCollector()
        {
            // The analytics installer needs an app version and a system info service, so these
            // fixed ones are bound first.
            _container.BindInterfacesTo<Release>().AsSingle();
            _container.BindInterfacesTo<Windows>().AsSingle();
            var user = ScriptableObject.CreateInstance<Studio.Application.Preferences.StoredUserInfoPreference>();
            // The preference's private _id field is filled with a new string preference through
            // reflection before Data is set to its default. This gives the installer a user
            // preference that holds data.
            typeof(Studio.Application.Preferences.StoredUserInfoPreference).GetField("_id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(user, ScriptableObject.CreateInstance<Studio.PreferencesFramework.PreferenceTypes.StringPreference>());
            user.Data = user.DefaultData;
            _container.Bind<Studio.Application.Preferences.IStoredUserInfoPreference>().FromInstance(user);
            _container.Install<AnalyticsInstaller>();
            var tracking = _container.Resolve<Script.Services.Tracking.LEGOSnowplowTrackingService>();
            // Initialize is called before the start signal so the tracking service already listens
            // when the signal fires.
            tracking.Initialize();

            _container.Resolve<SignalBus>().Fire(new Studio.Application.Signals.ApplicationStartSignal());

            var events = Path.Combine(_folder, "backend", "events.json");
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // The event is sent in the background. The loop checks the back end's event file every
            // 100 ms until it holds "desktop_context" or ten seconds have passed.
            while (!(File.Exists(events) && File.ReadAllText(events).Contains("desktop_context")) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            // The service is disposed before the assertion, so a failed check does not leave it
            // running.
            tracking.Dispose();
            Assert.Contains("\"event\": \"collector/com.snowplowanalytics.snowplow/tp2\"", File.ReadAllText(events));
        }

        /// <summary>A part's weight, colours and price come from the back end in the price guide's currency.</summary>
        [Fact]
        public void PartMetaInfoAndPriceAreLoadedFromTheBackEnd()
        {
            var priceGuide = ScriptableObject.CreateInstance<Studio.Application.Preferences.PriceGuidePreferences>();
            Studio.Start.SceneBuilder.FillSerializedFields(priceGuide, new Studio.Start.DataFolders(_folder, _url));
            priceGuide.DefaultCurrency.Value = 1;
            var currencies = new CurrencyInfoService(_container.Resolve<IFileSystemService>(), priceGuide, new StudioPath.AppDataDirectory(Path.Combine(Studio.Start.DataFolders.AppFolder, "data")));
            var signalBus = _container.Resolve<SignalBus>();
            var status = new ThirdPartyServicesStatusService(_container.Resolve<IThirdPartyServicesStatusAPI>());
            Assert.True(WaitFor(() => status.IsPriviNexServiceAvailableAsync()));
            var service = new BrickMetaInfoService(new StudioPath.CachedApplicationDataDirectory(Path.Combine(_folder, "cache")), new KnownParts(), _container.Resolve<IPriceGuideAPI>(),
                _container.Resolve<IItemInfoAPI>(), currencies, status, _container.Resolve<IFileSystemService>(), signalBus);
            var priced = new UniTaskCompletionSource<bool>();
            // Only a signal marked as a price update completes the wait. Other meta-info updates
            // are ignored.
            signalBus.Subscribe<Studio.Application.Signals.BrickMetaInfoUpdatedSignal>(signal =>
            {
                if (signal.IsPrice)
                {
                    priced.TrySetResult(true);
                }
            });
            service.Initialize();

            WaitFor(async () =>
            {
                await service.LoadAllMetaInfoAsync();
                return 0;
            });
            Assert.Null(service.GetBLBrickPriceInfo("sbrick2x2", 2));
            WaitFor(() => priced.Task);
            var price = service.GetBLBrickPriceInfo("sbrick2x2", 2);
            service.Dispose();

            Assert.Equal(2.1, service.GetWeight("sbrick2x2"));
            // The weight comes from the meta info, and both average prices are compared together
            // with the currency code.
            Assert.Equal((currencies.DefaultCurrency.Code, 0.10, 0.05), (price.Currency, price.AveragePriceNewAvailable, price.AveragePriceUsedSold));
        }

        /// <summary>An empty cache file of all parts' meta info (a write cut short) counts as no cache: the load gets them from the back end.</summary>
        [Fact]
        public void AllPartsMetaInfoIsLoadedFromTheBackEndOverAnEmptyCacheFile()
        {
            var cache = Directory.CreateDirectory(Path.Combine(_folder, "cache", BrickMetaInfoService.BLBrickMetaInfoFolderName)).FullName;
            // A zero-length cache file must be treated like a missing one, not read as a list with
            // no parts.
            File.WriteAllText(Path.Combine(cache, BrickMetaInfoService.AllBLBrickMetaInfoFileName), "");
            // No price-guide preferences are given, because this test only needs weights.
            var currencies = new CurrencyInfoService(_container.Resolve<IFileSystemService>(), null, new StudioPath.AppDataDirectory(Path.Combine(Studio.Start.DataFolders.AppFolder, "data")));
            var status = new ThirdPartyServicesStatusService(_container.Resolve<IThirdPartyServicesStatusAPI>());
            // The status is asked first, so the update loop's own check can't leave the load a status still unanswered.
            Assert.True(WaitFor(() => status.IsPriviNexServiceAvailableAsync()));
            var service = new BrickMetaInfoService(new StudioPath.CachedApplicationDataDirectory(Path.Combine(_folder, "cache")), new KnownParts(), _container.Resolve<IPriceGuideAPI>(),
                _container.Resolve<IItemInfoAPI>(), currencies, status, _container.Resolve<IFileSystemService>(), _container.Resolve<SignalBus>());
            service.Initialize();

            WaitFor(async () =>
            {
                await service.LoadAllMetaInfoAsync();
                return 0;
            });
            service.Dispose();

            // The loading flag must be cleared once the load from the back end has finished.
            Assert.False(service.IsLoadingAllMetaInfo);
            Assert.Equal(2.1, service.GetWeight("sbrick2x2"));
        }

        /// <summary>The shipped currencies' exchange rates are read the same where numbers are written with a decimal comma.</summary>
        [Fact]
        public void CurrencyRatesAreReadTheSameWhereNumbersUseADecimalComma()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var decimalComma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            decimalComma.NumberFormat.NumberDecimalSeparator = ",";
            decimalComma.NumberFormat.NumberGroupSeparator = ".";
            // Only the service's construction runs under a culture that uses a decimal comma and a
            // dot for grouping. The finally block puts back the earlier culture so other tests are
            // not affected.
            System.Globalization.CultureInfo.CurrentCulture = decimalComma;
            CurrencyInfoService currencies;
            try
            {
                currencies = new CurrencyInfoService(_container.Resolve<IFileSystemService>(), null, new StudioPath.AppDataDirectory(Path.Combine(Studio.Start.DataFolders.AppFolder, "data")));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            // The shipped rates must come out as 1.0 and 0.9 rather than being misread because of
            // the comma culture.
            Assert.Equal((1.0f, 0.9f), (currencies.GetCurrencyInfoByName("US Dollar").ExRate, currencies.GetCurrencyInfoByName("Euro").ExRate));
        }

        /// <summary>
        /// Only "sbrick2x2" is known. Every mapping lookup finds nothing, and no colour info is
        /// found.
        /// </summary>
        private sealed class KnownParts : IPartInfoService
        {
            public System.Collections.Generic.IEnumerable<string> GetKnownBLItemNos() => new[] { "sbrick2x2" };
            public global::PartInfo GetFirstMappingInfoFromLDraw(string ldrawFileName) => null;
            public System.Collections.Generic.List<global::PartInfo> GetMappingInfoFromLDraw(string ldrawItemNo) => null;
            public global::PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo) => null;
            public global::PartInfo GetMappingInfoFromStudioItemNo(string studioId) => null;
            public void LoadNewPartsUpdates()
            {
            }
            public string GetBLItemNoFromLDraw(string ldrawItemNo) => null;
            public bool TryGetPartColorInfo(string blItemNo, int blColorId, out Studio.DataModel.Info.PartColorInfo partColorInfo)
            {
                partColorInfo = null;
                return false;
            }
        }

        private sealed class Release : Studio.Application.Services.Info.IAppVersionService
        {
            public bool IsEarlyAccess => false;
            /// <summary>
            /// A fixed release build, version "1.0.0_1", that is not early access.
            /// </summary>
            public Studio.DataModel.Version.Version_Date AppVersion { get; } = new Studio.DataModel.Version.Version_Date("1.0.0_1");
        }

        private sealed class Windows : Studio.Application.Services.Info.ISystemInfoService
        {
            public Studio.DataModel.Info.OSType OSType => Studio.DataModel.Info.OSType.Windows64;
            public string OSVersion => "10";
        }

        /// <summary>
        /// A patch step that does nothing and whose result is the default, so the popup step runs
        /// with no patch info.
        /// </summary>
        private sealed class NoPatch : IInitializationStepWithResult<StudioPatchInfo>
        {
            public bool IsCritical => false;
            public bool RequiresInternetConnection => false;
            public Studio.Application.Configuration.OptionalFeature? RequiredFeature => null;
            public InitializationType InitializationType => InitializationType.Initial;

            public UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<Studio.DataModel.Info.BasicProgressData> progress = null)
            {
                return UniTask.CompletedTask;
            }

            public UniTask<StudioPatchInfo> AwaitResultAsync()
            {
                return UniTask.FromResult(default(StudioPatchInfo));
            }
        }

        private sealed class RecordingNotices : IStartupCriticalNotificationUIService
        {
            /// <summary>
            /// Notices are only appended here, in the order they would be shown, so a test can
            /// count them and read their fields.
            /// </summary>
            public readonly System.Collections.Generic.List<CriticalNotification> Shown = new System.Collections.Generic.List<CriticalNotification>();

            public bool HasShownConnectionErrorPopup { get; set; }

            public UniTask ShowCriticalNotificationAsync(CriticalNotification notification, bool hasMoreNotifications, CancellationToken cancellationToken)
            {
                Shown.Add(notification);
                return UniTask.CompletedTask;
            }
        }
    }
}
