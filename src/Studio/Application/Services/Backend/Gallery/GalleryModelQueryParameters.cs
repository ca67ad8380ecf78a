/*
 * Value type that bundles the gallery model query settings (visibility and publish-date filters,
 * sort type and order, and a text filter) and compares them field by field.
 */
using System;
using Studio.DataModel.BackendData;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Services.Backend.Gallery
{
    public struct GalleryModelQueryParameters : IEquatable<GalleryModelQueryParameters>
    {
        public GalleryVisibilityFilter VisibilityFilter;
        public GalleryPublishDateFilter PublishDateFilter;
        public GalleryModelSortType SortType;
        public SortOrder SortOrder;
        public string TextFilter;

        public bool Equals(GalleryModelQueryParameters other)
        {
            // TextFilter uses string ==, which is ordinal and case-sensitive; two null filters
            // compare equal.
            return VisibilityFilter == other.VisibilityFilter && PublishDateFilter == other.PublishDateFilter && SortType == other.SortType && SortOrder == other.SortOrder && TextFilter == other.TextFilter;
        }

        public override bool Equals(object obj)
        {
            return obj is GalleryModelQueryParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The hash leaves out both filter fields. Values that are equal still hash the same,
            // because Equals also compares these three fields.
            return HashCode.Combine((int)SortType, (int)SortOrder, TextFilter);
        }
    }
}
