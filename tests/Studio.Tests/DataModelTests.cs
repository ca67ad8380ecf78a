using Studio.Application.Utility;
using Studio.DataModel.Preferences.Data;
using Studio.DataModel.Version;
using Studio.PreferencesFramework;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public class DataModelTests
    {
        // The appearance preferences are saved as one JSON text; the background colour must come
        // back from it unchanged.
        [Fact]
        public void AppearanceBackgroundColorSurvivesSaveAndLoad()
        {
            var serializer = new JsonPreferenceSerializer();
            var saved = new AppearancePreferencesData
            {
                BackGroundColor = new Color(0.25f, 0.5f, 0.75f, 1f),
                OutlineEdge = true,
                RenderingQuality = 2,
            };

            string json = serializer.Serialize(saved);
            var loaded = serializer.Deserialize(json, new AppearancePreferencesData());

            Assert.Equal(saved.BackGroundColor, loaded.BackGroundColor);
            Assert.True(loaded.OutlineEdge);
            Assert.Equal(2, loaded.RenderingQuality);
        }

        // A text preference (a saved filter or name) must come back from its stored JSON over
        // the default it starts from.
        [Fact]
        public void TextPreferenceSurvivesSaveAndLoad()
        {
            var serializer = new JsonPreferenceSerializer();

            string json = serializer.Serialize("Castle");

            Assert.Equal("Castle", serializer.Deserialize(json, "All"));
        }

        // Files are handled by the version that saved them: versions order number by number, and
        // a missing version comes first.
        [Fact]
        public void VersionsCompareNumberByNumber()
        {
            Assert.True(VersionUtility.Compare(new Version_Date("2.3.0_1"), VersionUtility.Version_ConnectivityPackage) < 0);
            Assert.True(VersionUtility.Compare(new Version_Date("2.0.1_76"), VersionUtility.Version_Texture_DefaultScale) > 0);
            Assert.Equal(0, VersionUtility.Compare(new Version_Date("2.1.3_2"), VersionUtility.Version_RubberColor));
            Assert.True(VersionUtility.Compare(null, VersionUtility.Version_RubberColor) < 0);
        }
    }
}
