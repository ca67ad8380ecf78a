using Studio.Presentation.UI.Configuration;
using Xunit;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Tests
{
    public class EnumMappingTests
    {
        // The gallery service asks for its defaults by the back-end names (SortByCreatedDate, Desc,
        // LastModified); the gallery dropdowns must show them as the matching options.
        [Fact]
        public void GalleryDefaultsByBackendNames_ShowAsTheMatchingDropdownOptions()
        {
            var sortTypeIndex = System.Array.IndexOf(GalleryEnumConfiguration.MyModelsSortTypeOrder, MyModelsSortType.SortByCreatedDate);
            var sortOrderIndex = System.Array.IndexOf(GalleryEnumConfiguration.SortOrderOrder, SortOrder.Desc);

            Assert.Equal(0, sortTypeIndex);
            Assert.Equal(1, sortOrderIndex);
            Assert.Equal(GalleryEnumConfiguration.SortOrderDescendingDisplayName, SortOrder.Desc.ToDisplayName());
            Assert.Equal(GalleryEnumConfiguration.MyModelsSortTypeModifiedDateDisplayName, MyModelsSortType.LastModified.ToDisplayName());
        }
    }
}
