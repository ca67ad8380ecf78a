/*
 * Declares the gallery's category catalogue: a list of activity categories, plus one fixed
 * category for each kind such as staff picks, popular, space or vehicles. The properties are meant
 * to be read only after WaitUntilInitializedAsync completes.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// The gallery categories, available once the service has initialized.
    /// </summary>
    public interface IGalleryCategoryService
    {
        /// <summary>
        /// Read-only to callers; how many activities it holds is up to the implementation.
        /// </summary>
        IReadOnlyList<IGalleryCategory> ActivityCategories { get; }
        IGalleryCategory StaffPicksCategory { get; }
        IGalleryCategory PopularCategory { get; }
        IGalleryCategory SpaceCategory { get; }
        IGalleryCategory BuildingCategory { get; }
        IGalleryCategory AnimalCategory { get; }
        IGalleryCategory SeasonalCategory { get; }
        IGalleryCategory VehiclesCategory { get; }
        IGalleryCategory MechaCategory { get; }
        IGalleryCategory CharacterCategory { get; }
        IGalleryCategory LifeCategory { get; }
        IGalleryCategory MiscCategory { get; }
        UniTask WaitUntilInitializedAsync();
    }
}
