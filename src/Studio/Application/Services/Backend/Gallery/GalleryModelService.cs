/*
 * Wraps the gallery API client: it converts app-side sort and filter enums to their BFF
 * equivalents, calls the endpoint, and maps the returned DTOs into paged GalleryModel results.
 * Public gallery and staff-pick pages go through HandleReturnedModels. When a user is logged in,
 * that helper makes a second request through AreLikedAsync and copies the like flags onto the
 * models by position. Liked-model and own-model pages are built directly, marking every model
 * liked or stamping the logged-in user as creator. List queries log API failures and return null,
 * while like updates, details and view recording throw StudioWebServiceException, and downloads
 * let every error propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Beltarel.Core;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Utility;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using UnityEngine;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Services.Backend.Gallery
{
    public class GalleryModelService : IGalleryModelService
    {
        /// <summary>
        /// Source of every gallery metadata call. Its responses carry a StatusCode, ErrorText and
        /// typed Data.
        /// </summary>
        private readonly IGalleryModelAPI _galleryModelAPI;
        /// <summary>
        /// Used only by DownloadModelAsync, to fetch the file bytes from the URL the gallery API
        /// hands out.
        /// </summary>
        private readonly IRequestClient _requestClient;
        /// <summary>
        /// Supplies IsLoggedIn, which gates the like lookup, and LoggedInUser, which is stamped
        /// onto the user's own models.
        /// </summary>
        private readonly IBffAccessTokenService _tokenService;

        /// <summary>
        /// {0} is filled with a subject, so GetModelsErrorMessage reads "Failed to get gallery
        /// models".
        /// </summary>
        private const string k_GetModelsErrorMessageTemplate = "Failed to get {0}";
        public static string GetModelsErrorMessage => string.Format(k_GetModelsErrorMessageTemplate, "gallery models");
        public static string GetLikeModelsErrorMessage => string.Format(k_GetModelsErrorMessageTemplate, "My liked models");
        public static string StaffPickedModelsErrorMessage => string.Format(k_GetModelsErrorMessageTemplate, "StaffPick models");

        public GalleryModelService(IGalleryModelAPI galleryModelAPI,
            IRequestClient requestClient, IBffAccessTokenService tokenService)
        {
            _galleryModelAPI = galleryModelAPI;
            _requestClient = requestClient;
            _tokenService = tokenService;
        }

        /// <summary>
        /// Defaults sort by likes descending with only legally usable models and no date or
        /// category filter. A null result means the request failed. A page with an empty Items
        /// array means there were no matches, and it still carries PageNumber and TotalCount.
        /// </summary>
        public async UniTask<PagedResult<GalleryModel>> GetModelsAsync(int page, int pageSize,
            GalleryModelSortType sortType = GalleryModelSortType.ByLike, SortOrder sortOrder = SortOrder.Desc,
            GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.None, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.LegallyUsableOnly, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.None,
            string searchText = "", CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetGalleryModelsAsync(page, pageSize,
                    categoryFilter.ToBFFGalleryCategoryFilter(),
                    publishedFilter.ToBFFPublishDateFilter(),
                    sortType.ToBFFSortType(),
                    sortOrder.ToBFFSortOrder(),
                    visibilityFilter.ToBFFVisibilityFilter(),
                    searchText,
                    cancellationToken);
                // HandleReturnedModels checks the status, maps the DTOs and, for logged-in users,
                // adds like flags.
                return await HandleReturnedModels(response);
            }
            catch (APIException e)
            {
                // The API error code is cast to HttpStatusCode and the failure is logged instead
                // of thrown, so callers only see null.
                Debug.LogException(new StudioWebServiceException(GetModelsErrorMessage, (HttpStatusCode)e.ErrorCode,
                    e.Message));
                return null;
            }
        }

        /// <summary>
        /// Same flow as GetModelsAsync against the staff-picks endpoint, which takes no category
        /// filter.
        /// </summary>
        public async UniTask<PagedResult<GalleryModel>> GetStaffPickedModelsAsync(int page, int pageSize,
            GalleryModelSortType sortType = GalleryModelSortType.ByLike, SortOrder sortOrder = SortOrder.Desc,
            GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.None, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.LegallyUsableOnly, string searchText = "",
            CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetStaffPicksGalleryModelsAsync(page, pageSize,
                    publishedFilter.ToBFFPublishDateFilter(),
                    sortType.ToBFFSortType(),
                    sortOrder.ToBFFSortOrder(),
                    visibilityFilter.ToBFFVisibilityFilter(),
                    searchText,
                    cancellationToken);
                return await HandleReturnedModels(response);
            }
            catch (APIException e)
            {
                Debug.LogException(new StudioWebServiceException(StaffPickedModelsErrorMessage, (HttpStatusCode)e.ErrorCode,
                    e.Message));
                return null;
            }
        }

        /// <summary>
        /// Returns one flag per entry in the server's ModelsLiked list, in that list's order.
        /// UpdateModelLikeStatusAsync assumes this order matches modelIds. Only APIException
        /// becomes a logged null; any other exception propagates to the caller.
        /// </summary>
        public async UniTask<bool[]> AreLikedAsync(List<int> modelIds, CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetModelsAreLikedAsync(modelIds, cancellationToken);
                response.EnsureSuccessStatusCode();
                return response.Data.ModelsLiked.Select(x => x.IsLiked).ToArray();
            }
            catch (APIException e)
            {
                Debug.LogException(new StudioWebServiceException($"Failed to fetch whether models are liked by user: {modelIds}",
                    (HttpStatusCode)e.ErrorCode,
                    e.Message));
                return null;
            }
        }

        /// <summary>
        /// The parameter order differs from GetModelsAsync, with publishedFilter before sortType,
        /// so positional callers must not assume the same layout.
        /// </summary>
        public async UniTask<PagedResult<GalleryModel>> GetMyLikedModelsAsync(int page, int pageSize,
            GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.None,
            GalleryModelSortType sortType = GalleryModelSortType.ByLike, SortOrder sortOrder = SortOrder.Desc,
            GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.LegallyUsableOnly, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.None,
            string searchText = "", CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetMyLikedModelsAsync(page, pageSize,
                    publishedFilter.ToBFFPublishDateFilter(),
                    sortType.ToBFFSortType(),
                    sortOrder.ToBFFSortOrder(),
                    visibilityFilter.ToBFFVisibilityFilter(),
                    categoryFilter.ToBFFGalleryCategoryFilter(),
                    searchText,
                    cancellationToken);


                // The status is checked directly instead of through EnsureSuccessStatusCode, so a
                // non-OK reply is logged with the server's ErrorText and yields null.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Debug.LogException(new StudioWebServiceException("Failed to get user's Liked models.",
                        response.StatusCode, response.ErrorText));
                    return null;
                }

                var models = new PagedResult<GalleryModel>
                {
                    PageNumber = response.Data.PageNumber,
                    TotalCount = response.Data.TotalCount,
                    Items = Array.Empty<GalleryModel>()
                };

                // With no models, the caller still gets the page number and total count with an
                // empty Items array.
                if (response.Data?.Models == null || response.Data.Models.Count <= 0)
                    return models;


                // Select mutates each mapped instance in place and returns it, so no copies are
                // made.
                var galleryModels = response.Data.Models
                        .ConvertAll(BFFModelExtension.MapToDataModel)
                        .Select(m =>
                        {
                            // Every model on this endpoint is one the user has liked, so the flag
                            // is set here and no AreLikedAsync round trip is needed.
                            m.IsModelLiked = true;
                            return m;
                        }).ToArray();


                models.Items = galleryModels;

                return models;
            }
            catch (APIException e)
            {
                Debug.LogException(new StudioWebServiceException(GetLikeModelsErrorMessage, (HttpStatusCode)e.ErrorCode,
                    e.Message));
                return null;
            }
        }

        /// <summary>
        /// Unlike the list queries, a failure is rethrown as StudioWebServiceException with the API
        /// status, so the caller must handle it.
        /// </summary>
        public async UniTask UpdateLikeAsync(int modelId, bool newLikeStatus,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.PutModelIsLikedAsync(modelId, newLikeStatus, cancellationToken);
                response.EnsureSuccessStatusCode();
            }
            catch (APIException e)
            {
                throw new StudioWebServiceException($"Failed to like the model: {modelId}",
                    (HttpStatusCode)e.ErrorCode, e.Message);
            }
        }

        /// <summary>
        /// Uses the own-models sort type and publish status enums, each converted by its own BFF
        /// mapping. On failure it reuses the general gallery error message.
        /// </summary>
        public async UniTask<PagedResult<GalleryModel>> GetMyModelsAsync(int page, int pageSize,
            MyModelsSortType sortType = MyModelsSortType.SortByCreatedDate,
            SortOrder sortOrder = SortOrder.Desc,
            MyModelPublishStatus publishStatus = MyModelPublishStatus.None,
            CancellationToken cancellationToken = default)
        {
            try
            {

                var response = await _galleryModelAPI.GetMyGalleryModelsAsync(
                    page, pageSize,
                    sortType.ToBFFMyGalleryModelSortType(),
                    sortOrder.ToBFFSortOrder(),
                    publishStatus.ToBFFMyGalleryModelPublishStatus(),
                    cancellationToken);

                // Mapping is synchronous here because no like lookup is done for the user's own
                // models.
                return HandleReturnedMyModels(response);
            }
            catch (APIException e)
            {
                Debug.LogException(new StudioWebServiceException(GetModelsErrorMessage, (HttpStatusCode)e.ErrorCode,
                    e.Message));
                return null;
            }
        }

        /// <summary>
        /// Mirrors HandleReturnedModels, but sets Creator instead of like flags. It returns null on
        /// a non-OK status and an empty-items page when there are no models.
        /// </summary>
        private PagedResult<GalleryModel> HandleReturnedMyModels(APIResponse<GalleryModelListResponseDTO> response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Debug.LogException(new StudioWebServiceException("Failed to get my models from the gallery.",
                    response.StatusCode, response.ErrorText));
                return null;
            }

            var models = new PagedResult<GalleryModel>
            {
                PageNumber = response.Data.PageNumber,
                TotalCount = response.Data.TotalCount,
                Items = Array.Empty<GalleryModel>()
            };

            if (response.Data?.Models == null || response.Data.Models.Count <= 0)
                return models;

            GalleryModel[] galleryModels = response.Data.Models
                    .ConvertAll(BFFModelExtension.MapToDataModel)
                    .ToArray();

            // Each model's Creator is overwritten with the token service's logged-in user rather
            // than kept from the DTO mapping.
            foreach (var t in galleryModels)
                t.Creator = _tokenService.LoggedInUser;

            models.Items = galleryModels;

            return models;
        }

        /// <summary>
        /// Two-step download: request the file metadata, which carries a download URL and optional
        /// headers, then GET that URL and stream the body to path. There is no catch, so API, HTTP,
        /// IO and cancellation errors all reach the caller.
        /// </summary>
        public async UniTask DownloadModelAsync(int modelId, string path,
            CancellationToken cancellationToken = default)
        {
            var modelFile = await _galleryModelAPI.GetModelFileAsync(modelId, cancellationToken);
            modelFile.EnsureSuccessStatusCode();

            var downloadUrl = modelFile.Data.DownloadUrl;

            var request = _requestClient.CreateRequest(HttpMethod.Get, downloadUrl);
            // Headers supplied with the metadata are copied onto the download request, since the
            // URL may need them to be accepted.
            if (modelFile.Data.Headers is not null)
                foreach (var kvp in modelFile.Data.Headers)
                    request.AddHeader(kvp.Key, kvp.Value);

            var result = await request.SendAsync(cancellationToken);
            result.EnsureSuccessStatusCode();

            // Missing parent folders are created so File.Create can write to a fresh destination.
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // File.Create overwrites any existing file at path. Both streams are disposed when the
            // copy finishes or is cancelled.
            await using (var downloadStream = await result.ReadContentAsStreamAsync(cancellationToken))
            await using (var fileStream = File.Create(path))
                await downloadStream.CopyToAsync(fileStream, cancellationToken);
        }

        /// <summary>
        /// Returns the mapped details of the single model in response.Data.Model. API failures are
        /// thrown rather than turned into null.
        /// </summary>
        public async UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetModelDetailsAsync(modelId, cancellationToken);
                response.EnsureSuccessStatusCode();

                var modelInfo = response.Data.Model;
                return modelInfo.MapToDataModel();
            }
            catch (APIException e)
            {
                throw new StudioWebServiceException($"Failed to get model details for model: {modelId}",
                    (HttpStatusCode)e.ErrorCode, e.Message);
            }
        }

        /// <summary>
        /// Records a view of the model on the server. Nothing is returned, and failures throw
        /// StudioWebServiceException.
        /// </summary>
        public async UniTask ViewGalleryModelAsync(int modelId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.PostModelViewAsync(modelId, cancellationToken: cancellationToken);
                response.EnsureSuccessStatusCode();

            }
            catch (APIException e)
            {
                throw new StudioWebServiceException($"Failed to view model: {modelId}", (HttpStatusCode)e.ErrorCode,
                    e.Message);
            }
        }

        /// <summary>
        /// Shared by the public and staff-pick queries. It returns null on a non-OK status and an
        /// empty-items page when there are no models.
        /// </summary>
        private async Task<PagedResult<GalleryModel>> HandleReturnedModels(
            APIResponse<GalleryModelListResponseDTO> response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Debug.LogException(new StudioWebServiceException("Failed to get models from the gallery.",
                    response.StatusCode, response.ErrorText));
                return null;
            }

            var models = new PagedResult<GalleryModel>
            {
                PageNumber = response.Data.PageNumber,
                TotalCount = response.Data.TotalCount,
                Items = Array.Empty<GalleryModel>()
            };

            if (response.Data?.Models == null || response.Data.Models.Count <= 0)
                return models;

            GalleryModel[] galleryModels = response.Data.Models
                    .ConvertAll(BFFModelExtension.MapToDataModel)
                    .ToArray();

            // Anonymous users skip the extra request, so IsModelLiked keeps whatever value the
            // mapping gave it.
            if(_tokenService.IsLoggedIn)
                await UpdateModelLikeStatusAsync(galleryModels);

            models.Items = galleryModels;

            return models;
        }

        /// <summary>
        /// Matches flags to models by index. For ids [7, 9, 12] and flags [true, false, true],
        /// model 9 ends up not liked. If the lookup fails and returns null, no flag changes. The
        /// loop runs over the flags, so extra models beyond them keep their mapped value.
        /// </summary>
        private async UniTask UpdateModelLikeStatusAsync(GalleryModel[] galleryModels)
        {
            var modelIds = galleryModels.Select(x => x.ModelId).ToList();
            var response = await AreLikedAsync(modelIds);
            if (response == null)
                return;
            for (var i = 0; i < response.Length; i++)
                galleryModels[i].IsModelLiked = response[i];
        }


    }
}
