/*
 * Wraps a web backend's gallery service: it lists, details, likes and downloads user models, and
 * keeps the shared session ID current. Most calls build one or more named sub-requests for a
 * controller and method, serialize them twice into a MultiPostRequest, and pass the result to
 * PostRequestModelsAsync. That method first refreshes the session through GetSessionIdAsync and
 * then posts everything in the query string. Model lists are then passed to
 * UpdateModelsLoggedInUserLikedAsync, which sends one isLiked sub-request per model and sets
 * IsModelLiked on the same objects. The liked-models call and the file download skip the batch
 * path and use their own endpoints.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Interfaces;
using Studio.NorveVik.Json;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Gallery;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik
{
    public class GalleryAPI : IGalleryAPI
    {
        /// <summary>
        /// Logged by the calls that need a user when neither an explicit user ID nor a logged-in
        /// user is available.
        /// </summary>
        public const string NotLoggedInErrorMessage = "This API requires a logged-in user or specified user ID.";

        private readonly IGalleryAPISettings _settings;
        private readonly ISessionSettings _sessionSettings;
        private readonly INorveVikSharedSettings _sharedSettings;

        public GalleryAPI(IGalleryAPISettings settings, ISessionSettings sessionSettings, INorveVikSharedSettings sharedSettings)
        {
            _settings = settings;
            _sessionSettings = sessionSettings;
            _sharedSettings = sharedSettings;

            // Runs on every construction, so request defaults are set before any call on this
            // instance.
            PriviNexRequestDefaults.SetupDefaults();
        }

        public UniTask<Dictionary<int, UserModelList>> GetModelListAsync(List<int> pageNumList, int pageSize, SortType sortType = SortType.Likes, SortOrder sortOrder = SortOrder.Descending, PublishedFilter publishedFilter = PublishedFilter.AnyTime, VisibilityFilter visibilityFilter = VisibilityFilter.Downloadable, CategoryFilter categoryFilter = CategoryFilter.StaffPicks, string textFilter = "", int idUser = 0)
        {
            // The pages come back keyed by each page's StartIndex, not by the requested page
            // number.
            return GetModelListWithMethodAsync(pageNumList, pageSize, "getModelList", sortType, sortOrder, publishedFilter, visibilityFilter, categoryFilter, textFilter, idUser);
        }

        public async UniTask<UserModelList> GetUsersLikedModelListAsync(int pageNumber, int pageSize, SortType sortType = SortType.Likes, SortOrder sortOrder = SortOrder.Descending, PublishedFilter publishedFilter = PublishedFilter.AnyTime, VisibilityFilter visibilityFilter = VisibilityFilter.Downloadable, CategoryFilter categoryFilter = CategoryFilter.StaffPicks, string textFilter = "", int idUser = 0)
        {
            // A user ID of zero means "use the logged-in user"; without one the call logs and
            // returns null before sending anything.
            if (idUser == 0)
            {
                if (_sessionSettings.LoggedInUser == null)
                {
                    Debug.LogError(NotLoggedInErrorMessage);
                    return null;
                }

                idUser = _sessionSettings.LoggedInUser.UserNumber;
            }
            
            var request = new ModelListRequest
            {
                Page = pageNumber,
                PageSize = pageSize,
                SortType = sortType,
                SortOrder = sortOrder,
                PublishedFilter = publishedFilter,
                VisibilityFilter = visibilityFilter,
                CategoryFilter = categoryFilter,
                TextFilter = textFilter,
                UserId = idUser
            };
            
            // Unlike the other list calls, this goes to LikedModelsPath through the REST helper
            // with the app token and does not use the batched, session-encrypted post.
            var response = await Request.PriviNexRequestUtility.SendRESTAPIRequestAsync<UserModelList>(_settings.LikedModelsPath, request, _sharedSettings.AppToken);
            var modelList = response.Result;
            
            if (modelList != null)
            {
                await UpdateModelsLoggedInUserLikedAsync(modelList);
            }
            
            return modelList;
        }

        public async UniTask<List<GalleryActivity>> GetCurrentAndPastActivities()
        {
            // The server method takes no arguments, so an empty parameter array is sent.
            var dataToken = await PostSingleModelRequestAsync("_getActivities", "getCurrentAndPastActivities", new object[0]);
            // A missing answer or missing data yields null rather than an empty list.
            return dataToken?.ToObject<List<GalleryActivity>>(Json.Settings.DefaultSerializer);
        }

        public async UniTask<UserModelList> GetModelsForActivity(int id,
            PublishedFilter publishedFilter = PublishedFilter.AnyTime,
            SortType sortType = SortType.Likes, SortOrder sortOrder = SortOrder.Descending, string textFilter = "")
        {
            // The server expects id, sort type, sort order, published filter, then text, which is
            // not the order of this method's own parameters.
            var dataToken = await PostSingleModelRequestAsync("_getModelsForActivity", "getModelsForActivity",
                new object[] { id, (int)sortType, (int)sortOrder, (int)publishedFilter, textFilter });
            var modelList = dataToken?.ToObject<UserModelList>(Json.Settings.DefaultSerializer);

            if (modelList != null)
            {
                await UpdateModelsLoggedInUserLikedAsync(modelList);
            }

            return modelList;
        }

        /// <summary>
        /// Sends one batched sub-request and returns the data of its answer, or null when there is
        /// none.
        /// </summary>
        private async UniTask<JToken> PostSingleModelRequestAsync(string name, string method, object[] parameters)
        {
            // The controller is fixed here, so only studio.BLCUserModel methods can be sent
            // through this helper.
            var requestArr = new BasicPostRequest[]
            {
                new BasicPostRequest
                {
                    Name = name,
                    Controller = "studio.BLCUserModel",
                    Method = method,
                    Parameters = parameters
                }
            };

            var jsonResult = await PostRequestModelsAsync(JsonHelper.Serialize(new MultiPostRequest
            {
                FetchList = JsonHelper.Serialize(requestArr)
            }));

            if (string.IsNullOrEmpty(jsonResult))
            {
                return null;
            }

            var models = JObject.Parse(jsonResult)["models"] as JArray;
            // Only the first answer's data is read, and returnCode is not checked on this path.
            return models == null || models.Count == 0 ? null : models[0]["data"];
        }

        // Internal functions

        private async UniTask<Dictionary<int, UserModelList>> GetModelListWithMethodAsync(List<int> pageNumList, int pageSize, string method, SortType sortType, SortOrder sortOrder, PublishedFilter publishedFilter, VisibilityFilter visibilityFilter, CategoryFilter categoryFilter, string textFilter, int idUser)
        {
            var resultDic = new Dictionary<int, UserModelList>();

            // One sub-request per requested page; an empty list sends an empty batch, and a null
            // list throws here.
            var requestArr = new BasicPostRequest[pageNumList.Count];

            for (var reqId = 0; reqId < pageNumList.Count; reqId++)
            {
                var pageNum = pageNumList[reqId];
                // The page number in Name keeps each sub-request distinct, e.g. pages [1, 3]
                // become "_getListPage_1" and "_getListPage_3"; the parameter order must match
                // what the server method expects.
                requestArr[reqId] = new BasicPostRequest
                {
                    Name = "_getListPage_" + pageNum,
                    Controller = "studio.BLCUserModel",
                    Method = method,
                    
                    Parameters = new object[]
                    {
                        pageNum,
                        pageSize,
                        (int)sortType,
                        (int)sortOrder,
                        (int)publishedFilter,
                        (int)visibilityFilter,
                        (int)categoryFilter,
                        textFilter,
                        idUser
                    }
                };
            }

            // FetchList is itself a JSON string, so the request array is serialized once on its
            // own and then again inside the outer object.
            var jsonStr = JsonHelper.Serialize(new MultiPostRequest
            {
                FetchList = JsonHelper.Serialize(requestArr)
            });

            var jsonResult = await PostRequestModelsAsync(jsonStr);

            if (string.IsNullOrEmpty(jsonResult))
            {
                return null;
            }

            var jObject = JObject.Parse(jsonResult);

            // Any return code other than EC_OK discards the whole batch, even if some pages have
            // data.
            if ((string)jObject["returnCode"] != "EC_OK")
            {
                return null;
            }

            var models = jObject["models"] as JArray;

            if (models == null || models.Count == 0)
            {
                return null;
            }

            var serializer = Json.Settings.DefaultSerializer;

            for (var i = 0; i < models.Count; i++)
            {
                // Pages whose answer has no data are skipped, so the dictionary can hold fewer
                // entries than pages requested.
                var userModelList = models[i]["data"]?.ToObject<UserModelList>(serializer);

                if (userModelList != null)
                {
                    // Check if user liked these models  
                    await UpdateModelsLoggedInUserLikedAsync(userModelList);

                    // Dictionary.Add throws if two pages report the same StartIndex.
                    resultDic.Add(userModelList.StartIndex, userModelList);
                }
            }

            return resultDic;
        }

        public async UniTask<UserModelList> GetMyModelListAsync(MyModelsSortType sortType, SortOrder sortOrder, PublishStatus publishStatus)
        {
            // Requires a session user, because the returned models are tagged with that user's
            // details below.
            if (_sessionSettings.LoggedInUser == null)
            {
                Debug.LogError(NotLoggedInErrorMessage);
                return null;
            }

            // Fall back to all publish states
            if (!PublishStatusExtensions.TryGetAPIString(publishStatus, out var publishStatusAPI))
            {
                // An unmapped status still requests every state from the server; the flag check in
                // the loop then narrows the results.
                publishStatusAPI = "all";
            }

            var requestArr = new BasicPostRequest[]
            {
                new BasicPostRequest
                {
                    // This uses the studio.BLCMyModel controller and getModelListV2 with only sort
                    // and status, with no paging.
                    Name = "_getMyModelList",
                    Controller = "studio.BLCMyModel",
                    Method = "getModelListV2",
                    Parameters = new object[]
                    {
                        (int)sortType,
                        (int)sortOrder,
                        publishStatusAPI
                    }
                }
            };

            var jsonStr = JsonHelper.Serialize(new MultiPostRequest
            {
                FetchList = JsonHelper.Serialize(requestArr)
            });

            var jsonResult = await PostRequestModelsAsync(jsonStr);

            if (string.IsNullOrEmpty(jsonResult))
            {
                return null;
            }

            var jObject = JObject.Parse(jsonResult);

            var models = jObject["models"] as JArray;

            if (models == null || models.Count == 0)
            {
                return null;
            }

            var data = models[0]["data"];
            // The user's models sit one level deeper here, under data.models, with each entry's
            // fields in dmBasic.
            var modelsArray = data?["models"] as JArray;

            if (modelsArray == null || modelsArray.Count == 0)
            {
                return null;
            }

            var user = _sessionSettings.LoggedInUser;
            // One builder instance is shared by every returned model; UserId takes the session's
            // UserNumber and UserName takes its UserId.
            var builder = new UserBuilder { Stats = null, User = new User { UserId = user.UserNumber, UserName = user.UserId } };
            var list = new List<UserModel>();

            var serializer = Json.Settings.DefaultSerializer;

            for (var i = 0; i < modelsArray.Count; i++)
            {
                // Entries without dmBasic are skipped.
                var dataToken = modelsArray[i]["dmBasic"];
                if (dataToken != null)
                {
                    var userModel = dataToken.ToObject<UserModel>(serializer);

                    // only include models matching the requested publish status
                    if (!publishStatus.HasFlag(userModel.GetPublishStatusFlag()))
                        continue;
                    
                    userModel.UserBuilder = builder;
                    list.Add(userModel);

                }
            }

            // TotalCount counts server entries before filtering, e.g. 5 entries with 2 filtered
            // out give 3 models and a TotalCount of 5.
            return new UserModelList { StartIndex = 0, TotalCount = modelsArray.Count, Models = list.ToArray() };
        }

        public async UniTask<UserModelDetail> GetModelDetailAsync(int idModel, bool incrementBackendViewCount = true)
        {
            var requestArr = new BasicPostRequest[]
            {
                new BasicPostRequest
                {
                    // The second parameter lets a caller view details without raising the backend
                    // view count.
                    Name = "_getModelDetail",
                    Controller = "studio.BLCUserModel",
                    Method = "getModelDetail",
                    Parameters = new object[] { idModel, incrementBackendViewCount }
                }
            };

            var jsonStr = JsonHelper.Serialize(new MultiPostRequest
            {
                FetchList = JsonHelper.Serialize(requestArr)
            });

            var jsonResult = await PostRequestModelsAsync(jsonStr);

            if (string.IsNullOrEmpty(jsonResult))
            {
                return null;
            }

            var jObject = JObject.Parse(jsonResult);

            var models = jObject["models"] as JArray;

            if (models == null || models.Count == 0)
            {
                return null;
            }

            var dataToken = models[0]["data"];

            // A missing data token returns null instead of deserializing into an empty detail.
            if (dataToken == null)
                return null;

            var modelDetail = dataToken.ToObject<UserModelDetail>(Json.Settings.DefaultSerializer);

            return modelDetail;
        }

        public async UniTask<bool> UpdateModelsLoggedInUserLikedAsync(UserModelList modelList)
        {
            // Models must be non-null; an empty array sends an empty batch and returns true when
            // the server answers EC_OK.
            var requestArr = new BasicPostRequest[modelList.Models.Length];
            var modelArray = modelList.Models;
            var modelCount = modelArray.Length;

            for (var reqId = 0; reqId < modelCount; reqId++)
            {
                var model = modelArray[reqId];
                requestArr[reqId] = new BasicPostRequest
                {
                    Name = string.Format("_IsLiked_{0}", reqId),
                    Controller = "studio.BLCUserModel",
                    Method = "isLiked",
                    Parameters = new object[]
                    {
                        model.ModelId
                    }
                };
            }
            
            var jsonStr = JsonHelper.Serialize(new MultiPostRequest
            {
                FetchList = JsonHelper.Serialize(requestArr)
            });

            var jsonResult = await PostRequestModelsAsync(jsonStr);

            if (string.IsNullOrEmpty(jsonResult))
            {
                return false;
            }

            var reader = JObject.Parse(jsonResult);

            var returnCode = (string)reader["returnCode"];

            // On failure the models' IsModelLiked values are left as they were, and false is
            // returned.
            if (returnCode != "EC_OK")
            {
                return false;
            }

            // Answers are matched to models by position: the answer at models[i] is written to
            // modelArray[i], which relies on the server replying in request order.
            for (var i = 0; i < modelCount; i++)
            {
                // A missing or null data value reads as not liked.
                modelArray[i].IsModelLiked = (bool?)reader["models"]?[i]?["data"] ?? false;
            }

            return true;
        }

        public async UniTask<bool> ToggleLikeAsync(int idModel)
        {
            var requestArr = new BasicPostRequest[]
            {
                new BasicPostRequest
                {
                    Name = "_ToggleLike",
                    Controller = "studio.BLCUserModel",
                    Method = "toggleLike",
                    Parameters = new object[] { idModel }
                }
            };

            var jsonStr = JsonHelper.Serialize(new MultiPostRequest
            {
                FetchList = JsonHelper.Serialize(requestArr)
            });

            var jsonResult = await PostRequestModelsAsync(jsonStr);

            if (string.IsNullOrEmpty(jsonResult))
            {
                return false;
            }

            var jObject = JObject.Parse(jsonResult);
            var returnCode = (string)jObject["returnCode"];

            // True means only that the toggle was accepted; the new like state is not read from
            // the response.
            return !string.IsNullOrEmpty(returnCode) && returnCode == "EC_OK";
        }

        public async UniTask<bool> DownloadIOFileAsync(int idModel, string outputPath,IProgress<float> progressReporter = null)
        {
            var urlPath = _settings.BaseUrl + _settings.DownloadFilePath;
            // The stored session ID is used as is, without a refresh through GetSessionIdAsync
            // first.
            var requestUrl = urlPath + "?__studio_session_=" + _sessionSettings.SessionId + "&idModel=" + idModel;

            using (var request = WebRequest.GetRequest(requestUrl, null))
            {
                try
                {
                    var response = await request.SendRequestForFileAsync(outputPath, progressReporter);
                    // A non-success status returns false; thrown exceptions are logged and also
                    // return false.
                    return response.HadSuccessCode;
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception);
                    return false;
                }
            }
        }

        private async UniTask<string> PostRequestModelsAsync(string jsonStr)
        {
            // The returned ID is ignored; the refresh matters because it may replace the stored
            // SessionId, which is read on the next line.
            await GetSessionIdAsync(); // ensures SessionSettings is up to date
            var sessionId = _sessionSettings.SessionId;

            if (string.IsNullOrEmpty(sessionId))
            {
                return null;
            }

            // The whole batch goes through Crypto.EncryptString with the session ID and travels in
            // the query string as secured_input.
            var strToSend = Crypto.EncryptString(_sessionSettings.SessionId, jsonStr);
            var extraStr = "__studio_session_=" + sessionId + "&secured_input=" + strToSend;

            var requestUrl = _settings.BaseUrl + _settings.GetModelsPath + "?" + extraStr;

            using (var request = WebRequest.PostRequest(requestUrl, null))
            {
                var responseJson = string.Empty;

                try
                {
                    // The body is set to an empty string; all payload is already in the URL.
                    request.SetContentFromStringAsJson(string.Empty);
                    var response = await request.SendRequestForStringAsync();
                    responseJson = response.Data;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    Debug.LogError(e.StackTrace);
                }

                // After an exception this is the empty string, which every caller treats as
                // failure through its IsNullOrEmpty check.
                return responseJson;
            }
        }

        public async UniTask<string> GetSessionIdAsync(string currentSessionId = null) 
        {
            // Starts at attempt 0, which allows one retry with a fresh session.
            return await GetSessionIdAsync(currentSessionId, 0);
        }
        
        private async UniTask<string> GetSessionIdAsync(string currentSessionId, int attempt)
        {
            var oldSessionID = _sessionSettings.SessionId;
            // With no argument the stored ID is reused, so the server can confirm or replace the
            // current session.
            currentSessionId ??= oldSessionID;
            
            // Without any session ID the server-tick path is called with no query, which asks for
            // a new session.
            var requestUrl = _settings.BaseUrl + _settings.GetServerTickPath + (currentSessionId != null ? "?__studio_session_=" + currentSessionId : "");

            using (var request = WebRequest.PostRequest(requestUrl, null))
            {
                try
                {
                    var response = await request.SendRequestForJsonAsync<Session>();

                    // Only a failed response with status code -10 is turned into an exception,
                    // routing it to the retry below; other failures go on to read response.Data.
                    if (!response.HadSuccessCode && response.StatusCode == -10)
                    {
                        throw new Exception(response.ResponseMessage);
                    }
                
                    var session = response.Data;

                    // The server tick is stored even when the returned session ID is not adopted.
                    _sessionSettings.CurrentServerTick = session.CurrentTick;

                    if (_sessionSettings.SessionId != oldSessionID)
                    {
                        // The session ID was changed while we were waiting, and it is not safe to overwrite the new one.
                        return _sessionSettings.SessionId;
                    }
            
                    // This write happens only if no other call changed the ID during the await;
                    // oldSessionID was captured before the request.
                    _sessionSettings.SessionId = session.SessionId;

                    return session.SessionId;
                }
                catch (Exception exception)
                {
                    // At most two requests are made: after the retry also fails, the error is
                    // logged and null is returned.
                    if (attempt > 0)
                    {
                        Debug.LogError(exception);
                        Debug.LogError(exception.StackTrace);
                        return null;
                    }
                    
                    // Could not reuse current sessionId, reset and try again to fetch new session.
                    _sessionSettings.SessionId = null;
                    // Passing null with the stored ID cleared makes the retry request a new
                    // session without a session query.
                    return await GetSessionIdAsync(null, 1);
                }
            }
        }
    }
}
