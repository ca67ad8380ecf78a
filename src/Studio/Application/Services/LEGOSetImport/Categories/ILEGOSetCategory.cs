using System;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// Query parameters for people who want to query for sets
    /// </summary>
    public struct LEGOSetQueryParameters : IEquatable<LEGOSetQueryParameters>
    {
        public LEGOSetSortType SortType;
        public SortOrder SortOrder;
        public bool CompleteFilter;
        public string TextFilter;

        public bool Equals(LEGOSetQueryParameters other)
        {
            // TextFilter is compared by value. A null filter and an empty filter count as
            // different.
            return SortType == other.SortType && SortOrder == other.SortOrder && CompleteFilter == other.CompleteFilter && TextFilter == other.TextFilter;
        }

        public override bool Equals(object obj)
        {
            return obj is LEGOSetQueryParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine((int)SortType, (int)SortOrder, CompleteFilter, TextFilter);
        }
    }

    /// <summary>
    /// One page source for the set browser. Each implementation decides which backend endpoint it
    /// queries.
    /// </summary>
    public interface ILEGOSetCategory
    {
        string Name { get; }
        
        /// <summary>
        /// If true, this category will only get shown if the user is logged in.
        /// </summary>
        bool RequiresLogin { get; }
        
        /// <summary>
        /// Page and pageSize are passed to the backend unchanged, so their indexing follows the
        /// endpoint.
        /// </summary>
        UniTask<LEGOSetList> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param);
    }
}
