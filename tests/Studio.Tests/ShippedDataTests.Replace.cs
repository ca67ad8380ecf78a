using System;
using System.IO;
using System.Linq;
using Script.Bucket;
using Studio.Application.Configuration.Path;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// E24: the replace tab suggests, for the selected part, the alternatives of the replacement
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
                // StudioInstaller binds the palettes' factories and StudioForAllInstaller the replace manager.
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
    }
}
