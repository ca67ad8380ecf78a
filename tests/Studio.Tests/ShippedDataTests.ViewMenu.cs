using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using PriviNex.PartUtils;
using Script.Bucket;
using Script.Services;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>StudioInstaller binds the palettes' factories and StudioForAllInstaller the replace manager.</summary>
        private void BindReplaceManager()
        {
            _container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle();
            _container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
            _container.BindFactory<Bucket, BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
            foreach (var service in new[] { typeof(Bucket), typeof(ReplaceManager) }.SelectMany(type => type.GetConstructors()[0].GetParameters()).Select(p => p.ParameterType).Distinct())
            {
                if (!_container.HasBinding(service))
                {
                    _container.Bind(service).FromInstance(null);
                }
            }
            _container.BindInterfacesAndSelfTo<ReplaceManager>().AsSingle();
        }

        /// <summary>
        /// The replace tab suggests, for the selected part, the alternatives of the replacement
        /// data in the folder the replace manager reads (the local application data, where the start
        /// points the update step's folder), each as the palette item its tile swaps the part for.
        /// </summary>
        [Fact]
        public void ReplaceTab_SuggestsTheReplacementDatasAlternativesForTheSelectedPart()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_work, "LocalApplicationData")).FullName);
            try
            {
                var folder = Directory.CreateDirectory(_container.Resolve<StudioPathInfoManager>().StudioReplaceInfoDirectory + "data").FullName;
                File.Copy(Path.Combine(s_Data, "ReplaceInfo", "data", "brick2x2.dat"), Path.Combine(folder, "brick2x2.dat"));
                var file = Open("parts.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
                BindReplaceManager();
                _container.Resolve<SelectionManager>().addToSelection(file.ActiveModel.SubLDrawPartsList[0]);

                var replace = _container.Resolve<ReplaceManager>();
                Assert.True(replace.PrepareSuggestedForSelectedParts());

                Assert.Equal(new[] { "brick1x2.dat colour 4", "plate2x2.dat colour 4" },
                    replace.Suggested.RootBucket.AllBucketItemList.Select(item => $"{item.ModelFileName} colour {item.ColorCode}").OrderBy(item => item));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            }
        }

        /// <summary>
        /// A selection of two part types and, after them, a submodel gets no suggestions, as a
        /// submodel alone does, and the replace tab does not throw.
        /// </summary>
        [Fact]
        public void ReplaceTab_SuggestsNothingForMixedPartTypesFollowedByASubmodel()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_work, "LocalApplicationData")).FullName);
            try
            {
                var file = Open("mixed.ldr", "0 FILE mixed.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 4 40 0 0 1 0 0 0 1 0 0 0 1 plate2x2.dat",
                    "1 4 80 0 0 1 0 0 0 1 0 0 0 1 wall.ldr", "0 NOFILE", "0 FILE wall.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick1x2.dat", "0 NOFILE");
                BindReplaceManager();
                // The two part types first, then the submodel.
                foreach (var part in file.ActiveModel.SubLDrawPartsList)
                {
                    _container.Resolve<SelectionManager>().addToSelection(part);
                }

                var replace = _container.Resolve<ReplaceManager>();

                Assert.True(replace.PrepareSuggestedForSelectedParts());
                Assert.Empty(replace.Suggested.RootBucket.AllBucketItemList);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            }
        }

        /// <summary>
        /// The colour validator flags a part in a colour it is not made in and suggests one of
        /// the colours it is made in, of the same colour category; a part in a colour it is made in
        /// is no issue.
        /// </summary>
        [Fact]
        public void ColorValidator_FlagsAPartInAColourItIsNotMadeInAndSuggestsOneItIsMadeIn()
        {
            var file = Open("parts.ldr", "1 15 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 4 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            new SubModelEditingManager(_container.Resolve<ILoadedFileService>(), null, null);
            // The back end's meta data: the brick is made in black, red and blue (colour ids 1, 2, 3).
            var validator = new ColorValidator(_container.Resolve<SignalBus>(), new MadeIn(1, 2, 3), new Progress<BasicProgressData>(), _container.Resolve<IColorLibrary>());
            var parts = file.ActiveModel.SubLDrawPartsList;

            Assert.True(validator.Evaluate(parts[0], out var suggested));
            Assert.Contains(suggested, new[] { 0, 4, 1 });
            Assert.False(validator.Evaluate(parts[1], out _));
        }

        /// <summary>Splitting the issue that groups two parts of one colour gives each part its own issue.</summary>
        [Fact]
        public void ColorValidator_SplitsAGroupedIssueIntoOneIssueAPart()
        {
            Open("parts.ldr", "1 15 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            new SubModelEditingManager(_container.Resolve<ILoadedFileService>(), null, null);
            var madeIn = new MadeIn(1, 2, 3);
            // The meta data service the back end's installer makes registers itself as the instance.
            var instance = typeof(IBrickMetaInfoService).GetProperty(nameof(IBrickMetaInfoService.Instance));
            instance.SetValue(null, madeIn);
            try
            {
                var validator = new ColorValidator(_container.Resolve<SignalBus>(), madeIn, new Progress<BasicProgressData>(), _container.Resolve<IColorLibrary>());
                // As the file's full load asks: the validator rebuilds its issues from the open model.
                validator.Clear();
                Assert.True(validator.UpdateDataIfNecessary());

                Assert.False(validator.ToggleGroupedFlag(validator.GetIssuedList().Single()));

                Assert.Equal(2, validator.GetIssuedList().Count);
            }
            finally
            {
                instance.SetValue(null, null);
            }
        }

        /// <summary>Part meta data whose every part is made in the given colours.</summary>
        private sealed class MadeIn : IBrickMetaInfoService
        {
            private readonly BrickMetaInfo _info;

            public MadeIn(params int[] colorIds) => _info = new BrickMetaInfo { AvailableColors = colorIds.Select(id => new BrickColorInfo { ColorId = id }).ToArray() };

            public bool IsLoadingAllMetaInfo => false;
            public BasicProgressData LoadAllMetaInfoProgressData => null;
            public UniTask LoadAllMetaInfoAsync() => UniTask.CompletedTask;
            public bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount) => (loadedCount = totalCount = 0) == 0;
            public bool IsBrickMetaInfoLoaded(string blItemNo) => true;
            public BrickMetaInfo GetMetaInfo(string blItemNo) => _info;
            public double GetWeight(string blItemNo) => 0;
            public BrickColorInfo GetColorInfo(string blItemNo, int colorId) => null;
            public BrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId) => null;
        }
    }
}
