/*
 * Connects the real price, currency and colour services to the test back end and checks which
 * colour CheapestColorBrickService picks for one part. Meta info for the one known part is loaded
 * first. Then a price is asked for each available colour, and the test waits for all of them,
 * because prices arrive one at a time and are announced on the signal bus. Only after that is the
 * cheapest colour computed and compared through the colour library's mapping from the back end's
 * colour id to an LDraw colour code.
 */
using System.Collections.Generic;
using System.IO;
using Script.Services;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.BFF.API;
using UnityEngine;
using Xunit;
using Zenject;
using StudioPath = Studio.Application.Configuration.Path.StudioPath;
using static Studio.Tests.EngineScene;

namespace Studio.Tests
{
    public sealed partial class BackendJobTests
    {
        /// <summary>
        /// The colour finder's cheapest colour, on the prices the part meta data service loads
        /// from the back end, is the brick's cheapest colour there (marketplace colour 1 of sbrick2x2).
        /// </summary>
        [Fact]
        public void CheapestColorIsTheBackEndsCheapestColourOfThePart()
        {
            var priceGuide = ScriptableObject.CreateInstance<Studio.Application.Preferences.PriceGuidePreferences>();
            Studio.Start.SceneBuilder.FillSerializedFields(priceGuide, new Studio.Start.DataFolders(_folder, _url));
            // The default currency is set before CurrencyInfoService is built from these
            // preferences.
            priceGuide.DefaultCurrency.Value = 1;
            var files = _container.Resolve<IFileSystemService>();
            var currencies = new CurrencyInfoService(files, priceGuide, new StudioPath.AppDataDirectory(Path.Combine(Studio.Start.DataFolders.AppFolder, "data")));
            var signalBus = _container.Resolve<SignalBus>();
            var status = new ThirdPartyServicesStatusService(_container.Resolve<IThirdPartyServicesStatusAPI>());
            // Asserted first, so an unavailable service fails the test here instead of showing up
            // later as prices that never come.
            Assert.True(WaitFor(() => status.IsPriviNexServiceAvailableAsync()));
            var cache = new StudioPath.CachedApplicationDataDirectory(Path.Combine(_folder, "cache"));
            var metaInfo = new BrickMetaInfoService(cache, new KnownParts(), _container.Resolve<IPriceGuideAPI>(),
                _container.Resolve<IItemInfoAPI>(), currencies, status, files, signalBus);
            metaInfo.Initialize();
            // WaitFor takes a function with a result, so the load, which gives none, is wrapped to
            // return a dummy 0.
            WaitFor(async () =>
            {
                await metaInfo.LoadAllMetaInfoAsync();
                return 0;
            });
            // Each colour's price is asked for when first looked up (as the colour palette's prices do) and comes in its own answer.
            var available = metaInfo.GetMetaInfo("sbrick2x2").AvailableColors;
            var priced = new Cysharp.Threading.Tasks.UniTaskCompletionSource<bool>();
            // Subscribed before the lookups start, so no update is missed. Each signal checks all
            // colours again, and TrySetResult ignores every call after the first success.
            signalBus.Subscribe<Studio.Application.Signals.BrickMetaInfoUpdatedSignal>(() =>
            {
                if (System.Array.TrueForAll(available, color => metaInfo.GetColorInfo("sbrick2x2", color.ColorId)?.PriceInfo != null))
                {
                    priced.TrySetResult(true);
                }
            });
            // The return value is dropped: the call only starts each colour's price request,
            // because the price may not be loaded yet.
            System.Array.ForEach(available, color => metaInfo.GetBLBrickPriceInfo("sbrick2x2", color.ColorId));
            WaitFor(() => priced.Task);
            var colors = new StudioColorLibrary(new StudioPath.CustomColorDirectory(Path.Combine(_folder, "colors")), new StudioPath.AppDirectory(Studio.Start.DataFolders.AppFolder), cache, files);
            colors.Initialize();
            var part = new LDrawPart();
            // The part is given the item number the meta info was loaded for, the only one
            // KnownParts reports.
            part.Model.IsBLItem = true;
            part.Model.PartInfo = new PartInfo { BLItemNo = "sbrick2x2" };

            // The two null arguments are services this test leaves out.
            var cheapest = new CheapestColorBrickService(metaInfo, colors, null, priceGuide, null).GetCheapestColorForBricks(new List<LDrawPart> { part });
            metaInfo.Dispose();

            Assert.Equal(colors.GetLDrawColorCodeFromBLId(1), cheapest[part]);
            // The two assertions can only both pass if colour ids 1 and 2 map to different LDraw
            // codes.
            Assert.NotEqual(colors.GetLDrawColorCodeFromBLId(2), cheapest[part]);
        }
    }
}
