/*
 * Uploads a model stream to the gallery in three steps. It first asks the gallery API for upload
 * details (URL, form fields, file key and an optional size limit), then POSTs the file as a
 * multipart form to that URL, and finally registers the returned file key with the model name
 * through the gallery API. The registration response is mapped to a ModelUploadResult. Failures at
 * each step become application exceptions, and the order matters: the size limit is checked before
 * any bytes are sent, and registration needs the FileKey from the first step.
 */
using Studio.Application.Exceptions;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using UnityEngine;

namespace Studio.Application.Services.Backend.Gallery
{
    public class GalleryModelUploaderService : IGalleryModelUploaderService
    {
        public const string FailedToGetUploadModelURL = "Failed to get upload model URL";
        public const string FailedToUploadModelToS3 = "Failed to upload model to S3";
        public const string FailedToUploadModelToPriviNex = "Failed to upload model to PriviNex";

        readonly IGalleryModelAPI _galleryModelAPI;
        readonly IRequestClient _requestClient;

        public GalleryModelUploaderService(IGalleryModelAPI galleryModelAPI, IRequestClient requestClient)
        {
            _galleryModelAPI = galleryModelAPI;
            _requestClient = requestClient;
        }

        public async UniTask<ModelUploadResult> UploadModelAsync(System.IO.Stream streamFile, string modelName, CancellationToken cancellationToken)
        {
            // An empty or null name is rejected before any network call is made.
            if (string.IsNullOrEmpty(modelName))
            {
                throw new InvalidNameException();
            }

            UploadModelURLResponseDTO uploadURLDetails;
            try
            {
                // Only APIException is translated below; any other exception, such as a
                // cancellation, propagates unchanged.
                var apiResult = await _galleryModelAPI.GetUploadModelURLResponseAsync(cancellationToken);
                apiResult.EnsureSuccessStatusCode();
                uploadURLDetails = apiResult.Data;
            }
            catch (APIException e)
            {
                // The API's numeric error code is cast straight to HttpStatusCode for the wrapped
                // exception.
                throw new StudioWebServiceException(FailedToGetUploadModelURL, (HttpStatusCode)e.ErrorCode, e.Message);
            }

            // The check is skipped when the response gives no limit. For example, with a limit of
            // 10,000,000 and a 12,000,000-byte stream, it throws before the upload starts; reading
            // Length requires a seekable stream.
            if (uploadURLDetails.UploadSizeLimit is {} limit)
            {
                if (streamFile.Length > (long)limit)
                {
                    throw new MaxUploadSizeExceededException(limit);
                }
            }

            await PostUploadToS3Async(streamFile, uploadURLDetails, cancellationToken);

            return await UploadModelToPriviNex(uploadURLDetails.FileKey, modelName, cancellationToken);
        }

        async UniTask PostUploadToS3Async(System.IO.Stream streamFile, UploadModelURLResponseDTO uploadModelURLDetails, CancellationToken cancellationToken)
        {
            using MultipartFormDataContent form = new MultipartFormDataContent();
            // The pattern match skips both a null and an empty field collection; each field is
            // sent as a form part named by its key.
            if (uploadModelURLDetails.Fields is { Count: > 0 })
            {
                foreach (var field in uploadModelURLDetails.Fields)
                {
                    form.Add(new StringContent(field.Value), field.Key);
                }
            }

            var file = new StreamContent(streamFile);
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "file");

            // This request goes through the generic request client to the URL returned earlier,
            // not through the gallery API.
            var request = _requestClient.CreateRequest(HttpMethod.Post, uploadModelURLDetails.Url);
            request.SetBody(form);
            var response = await request.SendAsync(cancellationToken);

            // Any exception from the status check is replaced by one built from the status code
            // and the reason phrase.
            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception)
            {
                throw ExceptionForS3Error(response.StatusCode, response.ReasonPhrase);
            }
        }

        /// <summary>
        /// The content argument receives the reason phrase. A 400 status containing
        /// "EntityTooLarge" maps to MaxUploadSizeExceededException with no limit, and one
        /// containing "ExpiredToken" maps to ApplicationException. Every other case maps to
        /// StudioWebServiceException.
        /// </summary>
        static Exception ExceptionForS3Error(HttpStatusCode statusCode, string content)
        {
            switch (statusCode)
            {
                case HttpStatusCode.BadRequest:
                    if (content.Contains("EntityTooLarge"))
                    {
                        return new MaxUploadSizeExceededException();
                    }

                    if (content.Contains("ExpiredToken"))
                    {
                        return new ApplicationException();
                    }

                    return new StudioWebServiceException(FailedToUploadModelToS3, statusCode, content);
                default:
                    return new StudioWebServiceException(FailedToUploadModelToS3, statusCode, content);
            }
        }

        async UniTask<ModelUploadResult> UploadModelToPriviNex(string modelKey, string modelName, CancellationToken cancellationToken)
        {
            // Repeats the name check from UploadModelAsync for this registration step.
            if (string.IsNullOrEmpty(modelName))
            {
                throw new InvalidNameException();
            }

            try
            {
                var apiResponse = await _galleryModelAPI.PostUploadModelAsync(modelKey, modelName, cancellationToken);
                apiResponse.EnsureSuccessStatusCode();
                // Maps the DTO in the response to the data-model ModelUploadResult returned to the
                // caller.
                return apiResponse.Data.MapToDataModel();
            }
            catch (APIException e)
            {
                throw ExceptionForUploadAPIError(e);
            }
        }

        /// <summary>
        /// 401 goes through HandleUnauthorizedError, 413 becomes MaxUploadSizeExceededException
        /// without a limit, and any other code becomes StudioWebServiceException carrying the error
        /// content text.
        /// </summary>
        static Exception ExceptionForUploadAPIError(APIException apiException)
        {
            return apiException.ErrorCode switch
            {
                401 => HandleUnauthorizedError(apiException),
                413 => new MaxUploadSizeExceededException(),
                _ => new StudioWebServiceException(FailedToUploadModelToPriviNex, (HttpStatusCode)apiException.ErrorCode, apiException.ErrorContent.ToString())
            };
        }

        static Exception HandleUnauthorizedError(APIException apiException)
        {
            // An error body that mentions "verified" is reported as an unverified email; any other
            // 401 is first logged and then returned as the application's own
            // UnauthorizedAccessException.
            if (apiException.ErrorContent.ToString().Contains("verified"))
            {
                return new UnverifiedEmailException();
            }

            Debug.LogException(new StudioWebServiceException(
                FailedToUploadModelToPriviNex, (HttpStatusCode)apiException.ErrorCode, apiException.ErrorContent.ToString()));

            return new Exceptions.UnauthorizedAccessException();
        }
    }
}
