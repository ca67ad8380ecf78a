using System;
using System.IO;
using System.Linq;
using Script.Bucket;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Xunit;

namespace Studio.Tests
{
    public partial class BuildModePaletteTests
    {
        /// <summary>
        /// A recent part pinned as its pin's click pins it (IsPin, then the recent parts'
        /// UpdatePinInfo) goes first and stays first when more parts are used; the recent parts' file
        /// reads back with it pinned and the others not, as the next session loads it.
        /// </summary>
        [Fact]
        public void PinnedRecentPart_StaysFirstAndIsReadBackPinned()
        {
            BindRecentParts();
            var recent = _container.Resolve<Bucket_Factory>().Create();
            var brick = new BucketItem { ModelFileName = "brick2x2.dat", ColorCode = 4 };
            recent.AddItemToFirst(brick);
            recent.AddItemToFirst(new BucketItem { ModelFileName = "plate2x2.dat", ColorCode = 1 });

            brick.IsPin = true;
            recent.UpdatePinInfo(brick);
            recent.AddItemToFirst(new BucketItem { ModelFileName = "brick1x2.dat", ColorCode = 2 });

            Assert.Equal(new[] { "brick2x2.dat", "brick1x2.dat", "plate2x2.dat" }, recent.AllBucketItemList.Select(item => item.ModelFileName));
            var file = _files.Write("Recent", recent.WriteToString());
            var read = _container.Resolve<Bucket_Factory>().Create();
            read.loadFromLocal(file);
            Assert.Equal(new[] { ("brick1x2.dat", false), ("brick2x2.dat", true), ("plate2x2.dat", false) }, read.AllBucketItemList.Select(item => (item.ModelFileName, item.IsPin)).OrderBy(item => item.ModelFileName));
        }

        /// <summary>
        /// After a pinned recent part is removed, a newly used part goes right after the pins
        /// that are left, not one place further down.
        /// </summary>
        [Fact]
        public void RemovedPinnedRecentPart_NextUsedPartGoesRightAfterTheRemainingPin()
        {
            BindRecentParts();
            var recent = _container.Resolve<Bucket_Factory>().Create();
            var brick = new BucketItem { ModelFileName = "brick2x2.dat", ColorCode = 4 };
            var plate = new BucketItem { ModelFileName = "plate2x2.dat", ColorCode = 1 };
            recent.AddItemToFirst(new BucketItem { ModelFileName = "plate2x4.dat", ColorCode = 14 });
            recent.AddItemToFirst(plate);
            recent.AddItemToFirst(brick);
            brick.IsPin = true;
            recent.UpdatePinInfo(brick);
            plate.IsPin = true;
            recent.UpdatePinInfo(plate);
            recent.AddItemToFirst(new BucketItem { ModelFileName = "brick1x2.dat", ColorCode = 2 });

            recent.RemoveItem(brick);
            recent.AddItemToFirst(new BucketItem { ModelFileName = "hose.dat", ColorCode = 0 });

            Assert.Equal(new[] { "plate2x2.dat", "hose.dat", "brick1x2.dat", "plate2x4.dat" }, recent.AllBucketItemList.Select(item => item.ModelFileName));
        }

        /// <summary>The recent parts' buckets and part information, as StudioInstaller binds them; the preferences with these appearance settings.</summary>
        private void BindRecentParts(Studio.Application.Preferences.IAppearancePreferences appearance = null)
        {
            // StudioInstaller binds the palettes' buckets through their factory.
            _container.Rebind<Preferences>().FromInstance(new Preferences(null, null, null, null, appearance));
            _container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
            var updates = new NewPartsUpdatePathList(new StudioPath.NewPartsUpdatesDirectory(_files.Write("Updates", "")));
            _container.Rebind<IPartInfoService>().FromInstance(new PartInfoService(updates, _container.Resolve<IFileSystemService>(),
                new StudioPath.AppDataDirectory(Path.Combine(AppContext.BaseDirectory, "Data", "data")), _container.Resolve<StudioPath.CachedApplicationDataDirectory>(), new Studio.Application.Configuration.FeatureFlags()));
            foreach (var service in typeof(Bucket).GetConstructors()[0].GetParameters().Select(p => p.ParameterType).Where(type => !_container.HasBinding(type)))
            {
                _container.Bind(service).FromInstance(null);
            }
        }
    }
}
