/*
 * Translates enum values between the studio's own types and the DTO enums of the BFF model layer,
 * with one extension method per enum pair. Most methods go from studio to DTO to build gallery and
 * set queries: category filter, visibility, publish date, sort type and order, and publish status.
 * Category, content item type and item type go from DTO to studio, and item type also goes back.
 * The gallery and query mappings never throw; a null or unlisted input falls to a fixed default
 * chosen per method. The item and content type mappings instead throw ArgumentOutOfRangeException
 * for anything unlisted.
 */
using System;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework.PreferenceTypes;
using ItemType = Script.DataModels.ItemType;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Mapping
{
    public static class BFFEnumExtension
    {
        /// <summary>
        /// Turns a category received from the DTO side into the studio category, so the caller
        /// always gets a usable value.
        /// </summary>
        public static GalleryCategory ToStudioCategory(this GalleryCategoryDTO? categoryEnum)
        {
            // A missing category (null) is treated the same as an unrecognised one and grouped
            // under Other.
            if (!categoryEnum.HasValue) return GalleryCategory.Other;

            switch (categoryEnum.Value)
            {
                case GalleryCategoryDTO.Vehicles:
                    return GalleryCategory.Vehicles;
                case GalleryCategoryDTO.Playsets:
                    return GalleryCategory.PlaySets;
                case GalleryCategoryDTO.City:
                    return GalleryCategory.City;
                case GalleryCategoryDTO.Duplo:
                    return GalleryCategory.Duplo;
                case GalleryCategoryDTO.Animals:
                    return GalleryCategory.Animals;
                case GalleryCategoryDTO.Dinosaurs:
                    return GalleryCategory.Dinosaurs;
                case GalleryCategoryDTO.Monsters:
                    return GalleryCategory.Monsters;
                case GalleryCategoryDTO.Castle:
                    return GalleryCategory.Castle;
                case GalleryCategoryDTO.Pirates:
                    return GalleryCategory.Pirates;
            }

            // Reached by any DTO value the switch does not list; such values are grouped under
            // Other rather than rejected.
            return GalleryCategory.Other;
        }

        /// <summary>
        /// Other has its own case here, so only values outside all eleven cases fall to None,
        /// giving the same result as passing the None filter.
        /// </summary>
        public static GalleryCategoryFilterDTO ToBFFGalleryCategoryFilter(this GalleryCategoryFilter categoryFilter)
        {
            switch (categoryFilter)
            {
                case GalleryCategoryFilter.None:
                    return GalleryCategoryFilterDTO.None;
                case GalleryCategoryFilter.Vehicles:
                    return GalleryCategoryFilterDTO.Vehicles;
                case GalleryCategoryFilter.Playsets:
                    return GalleryCategoryFilterDTO.Playsets;
                case GalleryCategoryFilter.City:
                    return GalleryCategoryFilterDTO.City;
                case GalleryCategoryFilter.Duplo:
                    return GalleryCategoryFilterDTO.Duplo;
                case GalleryCategoryFilter.Animals:
                    return GalleryCategoryFilterDTO.Animals;
                case GalleryCategoryFilter.Dinosaurs:
                    return GalleryCategoryFilterDTO.Dinosaurs;
                case GalleryCategoryFilter.Monsters:
                    return GalleryCategoryFilterDTO.Monsters;
                case GalleryCategoryFilter.Castle:
                    return GalleryCategoryFilterDTO.Castle;
                case GalleryCategoryFilter.Pirates:
                    return GalleryCategoryFilterDTO.Pirates;
                case GalleryCategoryFilter.Other:
                    return GalleryCategoryFilterDTO.Other;
            }

            // Fallback for values outside the listed cases; it matches the explicit None mapping.
            return GalleryCategoryFilterDTO.None;
        }

        /// <summary>
        /// Any unlisted visibility value becomes Public, so the default never widens a query to All
        /// or narrows it to Private.
        /// </summary>
        public static GalleryVisibilityFilterDTO ToBFFVisibilityFilter(this GalleryVisibilityFilter visibilityFilter)
        {
            switch (visibilityFilter)
            {
                case GalleryVisibilityFilter.Public:
                    return GalleryVisibilityFilterDTO.Public;
                case GalleryVisibilityFilter.Private:
                    return GalleryVisibilityFilterDTO.Private;
                case GalleryVisibilityFilter.All:
                    return GalleryVisibilityFilterDTO.All;
            }

            return GalleryVisibilityFilterDTO.Public;
        }

        /// <summary>
        /// Unlisted publish-date values become Any, the same result as choosing Any explicitly.
        /// </summary>
        public static GalleryPublishDateFilterDTO ToBFFPublishDateFilter(this GalleryPublishDateFilter publishedFilter)
        {
            switch (publishedFilter)
            {
                case GalleryPublishDateFilter.Any:
                    return GalleryPublishDateFilterDTO.Any;
                case GalleryPublishDateFilter.Last24Hours:
                    return GalleryPublishDateFilterDTO.Last24Hours;
                case GalleryPublishDateFilter.LastWeek:
                    return GalleryPublishDateFilterDTO.LastWeek;
                case GalleryPublishDateFilter.LastMonth:
                    return GalleryPublishDateFilterDTO.LastMonth;
            }

            return GalleryPublishDateFilterDTO.Any;
        }

        /// <summary>
        /// Unknown maps to Unknown when given explicitly, but any value outside the five cases
        /// falls to Name instead, so the two paths give different results.
        /// </summary>
        public static GalleryModelSortTypeDTO ToBFFSortType(this GalleryModelSortType sortType)
        {
            switch (sortType)
            {
                case GalleryModelSortType.Unknown:
                    return GalleryModelSortTypeDTO.Unknown;
                case GalleryModelSortType.Name:
                    return GalleryModelSortTypeDTO.Name;
                case GalleryModelSortType.PublishedDate:
                    return GalleryModelSortTypeDTO.PublishedDate;
                case GalleryModelSortType.Pieces:
                    return GalleryModelSortTypeDTO.Pieces;
                case GalleryModelSortType.Builders:
                    return GalleryModelSortTypeDTO.Builders;
            }

            // Fallback for unlisted sort types; note it is Name, not Unknown.
            return GalleryModelSortTypeDTO.Name;
        }

        /// <summary>
        /// Any value other than Asc and Desc becomes Desc.
        /// </summary>
        public static SortOrderDTO ToBFFSortOrder(this SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case SortOrder.Asc:
                    return SortOrderDTO.Asc;
                case SortOrder.Desc:
                    return SortOrderDTO.Desc;
            }

            return SortOrderDTO.Desc;
        }

        /// <summary>
        /// Unlisted LEGO set sort values fall to Date.
        /// </summary>
        public static LEGOSetSortTypeDTO ToBFFLEGOSetSortType(this LEGOSetSortType sortType)
        {
            switch (sortType)
            {
                case LEGOSetSortType.Name:
                    return LEGOSetSortTypeDTO.Name;
                case LEGOSetSortType.Pieces:
                    return LEGOSetSortTypeDTO.Pieces;
                case LEGOSetSortType.Date:
                    return LEGOSetSortTypeDTO.Date;
            }

            return LEGOSetSortTypeDTO.Date;
        }

        /// <summary>
        /// LastModified maps to the DTO value named LatestModified; the names differ, and this
        /// switch fixes the pairing. Unlisted values fall to DateCreated.
        /// </summary>
        public static MyGalleryModelSortTypeDTO ToBFFMyGalleryModelSortType(this MyModelsSortType sortType)
        {
            switch (sortType)
            {
                case MyModelsSortType.LastModified:
                    return MyGalleryModelSortTypeDTO.LatestModified;
                case MyModelsSortType.Name:
                    return MyGalleryModelSortTypeDTO.Name;
                case MyModelsSortType.DateCreated:
                    return MyGalleryModelSortTypeDTO.DateCreated;
            }

            return MyGalleryModelSortTypeDTO.DateCreated;
        }

        /// <summary>
        /// Unlisted publish statuses fall to Unknown, the same result as the explicit Unknown case.
        /// </summary>
        public static MyGalleryModelPublishStatusDTO ToBFFMyGalleryModelPublishStatus(
            this MyModelPublishStatus publishStatus)
        {
            switch (publishStatus)
            {
                case MyModelPublishStatus.Unknown:
                    return MyGalleryModelPublishStatusDTO.Unknown;
                case MyModelPublishStatus.Published:
                    return MyGalleryModelPublishStatusDTO.Published;
                case MyModelPublishStatus.NotPublished:
                    return MyGalleryModelPublishStatusDTO.NotPublished;
            }

            return MyGalleryModelPublishStatusDTO.Unknown;
        }

        /// <summary>
        /// This method has no fallback, unlike the gallery mappings. Any DTO value outside the nine
        /// cases throws ArgumentOutOfRangeException carrying the value, so callers must handle the
        /// exception or pass only listed values.
        /// </summary>
        public static ItemType ToItemType(this ItemTypeDTO type)
        {
            switch (type)
            {
                case ItemTypeDTO.Higher:
                    return ItemType.Higher;
                case ItemTypeDTO.Lower:
                    return ItemType.Lower;
                case ItemTypeDTO.Unassigned:
                    return ItemType.Unassigned;
                case ItemTypeDTO.Document:
                    return ItemType.Document;
                case ItemTypeDTO.Catalog:
                    return ItemType.Catalog;
                case ItemTypeDTO.Part:
                    return ItemType.Part;
                case ItemTypeDTO.Minifig:
                    return ItemType.Minifig;
                case ItemTypeDTO.Set:
                    return ItemType.Set;
                case ItemTypeDTO.Book:
                    return ItemType.Book;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        
        /// <summary>
        /// This is the inverse of ToItemType over the same nine values, so a listed value survives
        /// a round trip, for example ItemType.Part to ItemTypeDTO.Part and back to ItemType.Part.
        /// Unlisted values throw the same way.
        /// </summary>
        public static ItemTypeDTO ToBFFItemType(this ItemType type)
        {
            switch (type)
            {
                case ItemType.Higher:
                    return ItemTypeDTO.Higher;
                case ItemType.Lower:
                    return ItemTypeDTO.Lower;
                case ItemType.Unassigned:
                    return ItemTypeDTO.Unassigned;
                case ItemType.Document:
                    return ItemTypeDTO.Document;
                case ItemType.Catalog:
                    return ItemTypeDTO.Catalog;
                case ItemType.Part:
                    return ItemTypeDTO.Part;
                case ItemType.Minifig:
                    return ItemTypeDTO.Minifig;
                case ItemType.Set:
                    return ItemTypeDTO.Set;
                case ItemType.Book:
                    return ItemTypeDTO.Book;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        
        /// <summary>
        /// Only Model, Part and Minifig are accepted; any other DTO value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ContentItemType ToContentItemType(this ContentItemTypeDTO type)
        {
            switch (type)
            {
                case ContentItemTypeDTO.Model:
                    return ContentItemType.Model;
                case ContentItemTypeDTO.Part:
                    return ContentItemType.Part;
                case ContentItemTypeDTO.Minifig:
                    return ContentItemType.Minifig;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
