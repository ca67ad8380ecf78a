using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.DataModel.BackendData;
using Studio.Application.Mapping;
using System.Threading;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// This class implements a gallery category that fetches models linked to a specific real-world or promotional event.
    /// Unlike standard <see cref="DefaultGalleryCategory"/> entities which rely on local filters, this category queries a dedicated activities API 
    /// using the event's unique ID. It also includes logic to check if the fetched models are currently liked by the user if they are logged in.
    /// </summary>
    public class GalleryActivityCategory : IGalleryCategory
    {
        /// <inheritdoc/>
        public string Name { get; }

        private readonly int _eventID;
        private readonly IGalleryActivitiesAPI _galleryActivitiesApi;
        private readonly IBffAccessTokenService _tokenService;
        private readonly IGalleryModelService _galleryModelService;

        public GalleryActivityCategory(
            string name,
            int eventID,
            IGalleryActivitiesAPI galleryActivitiesApi,
            IBffAccessTokenService tokenService,
            IGalleryModelService galleryModelService)
        {
            Name = name;
            _eventID = eventID;
            _galleryActivitiesApi = galleryActivitiesApi;
            _tokenService = tokenService;
            _galleryModelService = galleryModelService;
        }

        /// <inheritdoc/>
        public async UniTask<GalleryModelQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters param)
        {
            // The activity is looked up by its backend event ID. The query parameters are
            // converted to the BFF enum types.
            Studio.Common.Client.APIResponse<Studio.BFF.Model.GalleryModelListResponseDTO> response =
                await _galleryActivitiesApi.GetActivityModelsAsync(
                    _eventID,
                    page,
                    pageSize,
                    param.PublishDateFilter.ToBFFPublishDateFilter(),
                    param.SortType.ToBFFSortType(),
                    param.SortOrder.ToBFFSortOrder(),
                    param.TextFilter);

            if (response?.Data?.Models == null)
            {
                return new GalleryModelQueryResult
                {
                    Results = new List<GalleryModel>(),
                    TotalResults = 0
                };
            }

            List<GalleryModel> models = response.Data.Models.ConvertAll(BFFModelExtension.MapToDataModel);

            // Likes are looked up only for a logged-in user with a non-empty page. Otherwise
            // IsModelLiked keeps whatever value the mapping set.
            if (_tokenService.IsLoggedIn && models.Count > 0)
            {
                List<int> modelIds = models.Select(x => x.ModelId).ToList();
                // The liked flags are matched to models by position, so the service must return
                // them in the same order as modelIds.
                bool[] liked = await _galleryModelService.AreLikedAsync(modelIds, CancellationToken.None);
                for (int i = 0; i < liked.Length; i++)
                {
                    models[i].IsModelLiked = liked[i];
                }
            }

            return new GalleryModelQueryResult
            {
                Results = models,
                TotalResults = response.Data.TotalCount
            };
        }
    }
}
