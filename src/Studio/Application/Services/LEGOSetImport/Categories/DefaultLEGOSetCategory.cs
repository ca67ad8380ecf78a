using System;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Zenject;

namespace Studio.Application.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// Default category that fetches from the `sets` BFF endpoint
    /// </summary>
    public class DefaultLEGOSetCategory : ILEGOSetCategory
    {
        /// <summary>
        /// Detailed information about the category.
        /// </summary>
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public string CategoryName { get; set; }
            public bool RequiresLogin { get; set; }

            public InitializationData(string name, string categoryName, bool requiresLogin)
            {
                Name = name;
                CategoryName = categoryName;
                RequiresLogin = requiresLogin;
            }
            
            /// <summary>
            /// Strings are compared by value with ==, so two instances with equal text count as
            /// equal. The factory can use this as a key.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && CategoryName == other.CategoryName && 
                       RequiresLogin == other.RequiresLogin;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, CategoryName, RequiresLogin);
            }
        }
        /// <summary>
        /// Zenject factory that creates a category from its InitializationData.
        /// </summary>
        public class Factory : PlaceholderFactory<InitializationData, DefaultLEGOSetCategory>
        {
          
        }

        protected readonly ILEGOSetsAPI SetsAPI;
        protected readonly ILEGOSetSuggestionServiceSettings Settings;
        /// <summary>
        /// This is the backend category filter, which is separate from the display Name.
        /// </summary>
        protected readonly string CategoryName;
        
        // ILEGOSetCategory
        private readonly string _name;
        public string Name => _name;

        private readonly bool _requiresLogin;
        public bool RequiresLogin => _requiresLogin;
        
        /// <param name="data"></param>
        /// <param name="setsAPI">The API that we can use to query set information.</param>
        /// <param name="suggestionServiceSettings">The settings for the service.</param>
        public DefaultLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings)
        {
            _name = data.Name;
            _requiresLogin = data.RequiresLogin;
            
            CategoryName = data.CategoryName;
            SetsAPI = setsAPI;
            Settings = suggestionServiceSettings;
        }

        /// <summary>
        /// Default version that queries the 'sets' BFF endpoint
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="pageSize">The size of the page to request</param>
        /// <param name="param">Extra query parameters</param>
        /// <returns></returns>
        protected virtual async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(
            int page, 
            int pageSize, 
            LEGOSetQueryParameters param)
        {
            // When the complete filter is off, passing 0 lets every set through whatever its
            // missing-part ratio.
            var partPresenceRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0;

            var request = await SetsAPI.GetLEGOSetsAsync(page, pageSize, CategoryName, param.SortType.ToBFFLEGOSetSortType(), param.SortOrder.ToBFFSortOrder(), partPresenceRatio, param.TextFilter);
            // A non-success status throws here, so Data is only returned on success.
            request.EnsureSuccessStatusCode();
            return request.Data;
        }

        /// <summary>
        /// Requests sets to BFF and returns a category's response in a unified format.
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="pageSize">The size of the page to request</param>
        /// <param name="param">Extra query parameters</param>
        /// <returns></returns>
        public async UniTask<LEGOSetList> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var internalResponse = await GetSetsInternalAsync(page, pageSize, param);
            var setInfoList = new System.Collections.Generic.List<LEGOSetInfo>();
            // Throws if the response has a null Sets list.
            foreach (var s in internalResponse.Sets)
            {
                setInfoList.Add(new LEGOSetInfo
                {
                    SetNumber = s.SetNumber,
                    SetName = s.SetName,
                    CategoryName = LEGOSetUtility.ToMainCategory(s.CategoryName),
                    FullCategoryName = s.CategoryName,
                    ReleaseYear = s.ReleaseYear,
                    PartCount = s.PartCount,
                    LotCount = s.LotCount
                });
            }

            return new LEGOSetList
            {
                TotalResults = internalResponse.TotalCount,
                Results = setInfoList,
            };
        }
    }
}
