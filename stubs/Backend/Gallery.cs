// Stand-in for the BFF's gallery routes and the file storage its uploads go to: models, likes and
// views are kept in gallery.json, model files under gallery/; an upload is listed in its owner's
// models at once and can be downloaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Backend
{
    public static class Gallery
    {
        public static void Map(WebApplication app, Store store)
        {
            var bff = app.Bff();
            bff.MapGet("/gallery/activities", (HttpRequest request) =>
                BackendServer.Json(request, new JsonObject { ["activities"] = store.Read("gallery")["activities"].DeepClone() }));
            bff.MapGet("/gallery/activities/{eventId:int}/models", (HttpRequest request, int eventId) =>
                List(request, store, Published(store).Where(m => m["eventIds"]?.AsArray().Any(e => e.GetValue<int>() == eventId) == true)));
            bff.MapGet("/gallery/models/category/{category}", (HttpRequest request, string category) =>
                List(request, store, Published(store).Where(m => category is "Popular" or "None" || (string)m["category"] == category ||
                                                                 category == "StaffPicks" && m["staffPick"]?.GetValue<bool>() == true)));
            bff.MapGet("/gallery/models/staffpicks", (HttpRequest request) =>
                List(request, store, Published(store).Where(m => m["staffPick"]?.GetValue<bool>() == true)));
            bff.MapGet("/gallery/models/my-models", (HttpRequest request) => WithUser(request, store, userId =>
            {
                var status = (string)request.Query["publishStatus"];
                return List(request, store, Models(store).Where(m => m["creatorId"].GetValue<int>() == userId &&
                                                                     (status is null or "All" || (status is "Published") == m["isPublished"].GetValue<bool>())));
            }));
            bff.MapGet("/gallery/models/my-liked-models", (HttpRequest request) => WithUser(request, store, userId =>
            {
                var category = (string)request.Query["galleryCategoryFilter"];
                return List(request, store, Published(store).Where(m => IsLiked(m, userId) && (category is null or "None" or "Popular" || (string)m["category"] == category)));
            }));
            bff.MapGet("/gallery/models/is-liked", (HttpRequest request) => WithUser(request, store, userId =>
            {
                var ids = request.Query["modelIds"].Select(int.Parse).ToHashSet();
                var liked = Models(store).Where(m => ids.Contains(m["modelId"].GetValue<int>()))
                    .Select(m => (JsonNode)new JsonObject { ["modelId"] = m["modelId"].GetValue<int>(), ["isLiked"] = IsLiked(m, userId) });
                return Results.Json(new JsonObject { ["modelsLiked"] = new JsonArray(liked.ToArray()) });
            }));
            bff.MapGet("/gallery/models/{modelId:int}", (HttpRequest request, int modelId) => WithModel(store, modelId, model =>
            {
                var images = new JsonArray(new JsonObject { ["mediaFile"] = Image(model, "image"), ["thumbnail"] = Image(model, "thumbnail") });
                // The details hold the model's summary too.
                var details = Dto(model, store).AsObject();
                details["partCount"] = model["partCount"]?.DeepClone() ?? 0;
                details["lotCount"] = model["lotCount"]?.DeepClone() ?? 0;
                details["colorCount"] = model["colorCount"]?.DeepClone() ?? 0;
                details["hasCustomParts"] = false;
                details["images"] = images;
                // The program maps only model, part and minifigure items of a description; these models have none.
                details["descriptionContents"] = new JsonArray();
                return BackendServer.Json(request, new JsonObject { ["model"] = details });
            }));
            bff.MapPost("/gallery/models/{modelId:int}/view", (int modelId) => Change(store, modelId, model => model["viewCount"] = model["viewCount"].GetValue<int>() + 1));
            bff.MapGet("/gallery/models/{modelId:int}/file", (HttpRequest request, int modelId) =>
            {
                var file = (string)Models(store).FirstOrDefault(m => m["modelId"].GetValue<int>() == modelId && m["isDownloadable"].GetValue<bool>())?["file"];
                if (file == null || store.File(file) == null)
                {
                    return Results.NotFound();
                }
                Change(store, modelId, model => model["downloadCount"] = model["downloadCount"].GetValue<int>() + 1);
                return BackendServer.Json(request, new JsonObject { ["downloadUrl"] = $"~/files/{file}", ["headers"] = new JsonObject() });
            });
            bff.MapGet("/gallery/models/{modelId:int}/is-liked", (HttpRequest request, int modelId) => WithUser(request, store, userId =>
                WithModel(store, modelId, model => Results.Json(new { modelId, isLiked = IsLiked(model, userId) }))));
            bff.MapPut("/gallery/models/{modelId:int}/is-liked", async (HttpRequest request, int modelId) =>
            {
                var like = (await BackendServer.BodyAsync(request))?.GetValue<bool>() ?? false;
                return WithUser(request, store, userId => Change(store, modelId, model =>
                {
                    var likedBy = model["likedBy"] as JsonArray ?? new JsonArray();
                    var others = likedBy.Select(u => u.GetValue<int>()).Where(u => u != userId).ToList();
                    if (like)
                    {
                        others.Add(userId);
                    }
                    model["likedBy"] = new JsonArray(others.Select(u => (JsonNode)u).ToArray());
                }));
            });

            // The upload: an address and form fields to post the file to, then the model made from it.
            bff.MapGet("/gallery/models/upload", (HttpRequest request) => WithUser(request, store, userId =>
            {
                var key = Guid.NewGuid().ToString("N");
                return BackendServer.Json(request, new JsonObject
                {
                    ["url"] = "~/storage/upload", ["fields"] = new JsonObject { ["key"] = key }, ["fileKey"] = key,
                    ["uploadSizeLimit"] = store.Read("gallery")["uploadSizeLimit"].DeepClone(),
                });
            }));
            app.MapPost("/storage/upload", async (HttpRequest request) =>
            {
                // The storage's form post: the fields it handed out, then the file (a part that may have no file name).
                var boundary = Microsoft.Net.Http.Headers.HeaderUtilities.RemoveQuotes(Microsoft.Net.Http.Headers.MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
                var reader = new Microsoft.AspNetCore.WebUtilities.MultipartReader(boundary, request.Body);
                string key = null;
                for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
                {
                    var name = section.GetContentDispositionHeader()?.Name.Value;
                    if (name == "key")
                    {
                        key = await section.ReadAsStringAsync();
                    }
                    else if (name == "file" && !string.IsNullOrEmpty(key) && key.All(char.IsLetterOrDigit))
                    {
                        store.SaveFile($"uploads/{key}", section.Body);
                        return Results.NoContent();
                    }
                }
                return Results.BadRequest();
            }).DisableAntiforgery();
            bff.MapPost("/gallery/models/upload", (HttpRequest request, string key, string modelName) => WithUser(request, store, userId =>
            {
                if (string.IsNullOrEmpty(key) || key.Any(c => !char.IsLetterOrDigit(c)) || store.File($"uploads/{key}") == null)
                {
                    return Results.BadRequest();
                }
                var id = store.Update("gallery", gallery =>
                {
                    var modelId = gallery["nextId"].GetValue<int>();
                    gallery["nextId"] = modelId + 1;
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(store.Root, "gallery"));
                    System.IO.File.Move(store.File($"uploads/{key}"), System.IO.Path.Combine(store.Root, "gallery", $"{modelId}.io"));
                    var now = DateTime.UtcNow.ToString("o");
                    gallery["models"].AsArray().Add(new JsonObject
                    {
                        ["modelId"] = modelId, ["modelName"] = modelName ?? $"Model {modelId}", ["creatorId"] = userId, ["category"] = "Misc",
                        ["viewCount"] = 0, ["downloadCount"] = 0, ["commentCount"] = 0, ["creationDate"] = now, ["modifiedDate"] = now,
                        ["isPublished"] = false, ["isDownloadable"] = true, ["file"] = $"gallery/{modelId}.io", ["likedBy"] = new JsonArray(),
                    });
                    return modelId;
                });
                return BackendServer.Json(request, new JsonObject { ["id"] = id, ["editModelUrl"] = $"~/gallery/edit/{id}" });
            }));
            app.MapGet("/files/gallery/{name}", (string name) =>
                store.File($"gallery/{name}") is string path ? Results.File(path, "application/octet-stream") : Results.NotFound());
            app.MapGet("/gallery/edit/{modelId:int}", (int modelId) => Results.Content($"<html><body>Model {modelId}: edit page.</body></html>", "text/html"));
        }

        private static IEnumerable<JsonNode> Models(Store store)
        {
            return store.Read("gallery")["models"].AsArray();
        }

        private static IEnumerable<JsonNode> Published(Store store)
        {
            return Models(store).Where(m => m["isPublished"].GetValue<bool>());
        }

        private static bool IsLiked(JsonNode model, int userId)
        {
            return model["likedBy"]?.AsArray().Any(u => u.GetValue<int>() == userId) == true;
        }

        private static IResult WithUser(HttpRequest request, Store store, Func<int, IResult> action)
        {
            return Sessions.UserId(request, store) is int userId and > 0 ? action(userId) : Results.Unauthorized();
        }

        private static IResult WithModel(Store store, int modelId, Func<JsonNode, IResult> action)
        {
            var model = Models(store).FirstOrDefault(m => m["modelId"].GetValue<int>() == modelId);
            return model == null ? Results.NotFound() : action(model);
        }

        private static IResult Change(Store store, int modelId, Action<JsonNode> change)
        {
            return store.Update("gallery", gallery =>
            {
                var model = gallery["models"].AsArray().FirstOrDefault(m => m["modelId"].GetValue<int>() == modelId);
                if (model == null)
                {
                    return Results.NotFound();
                }
                change(model);
                return Results.Ok();
            });
        }

        /// <summary>A page of models as the list answers give them: filtered, sorted, paged, with the total.</summary>
        private static IResult List(HttpRequest request, Store store, IEnumerable<JsonNode> models)
        {
            var query = request.Query;
            var search = (string)query["searchText"];
            var visibility = (string)query["visibilityFilter"];
            var since = (string)query["galleryPublishDateFilter"] switch
            {
                "Past24Hours" or "Last24Hours" => DateTime.UtcNow.AddDays(-1),
                "PastWeek" or "LastWeek" => DateTime.UtcNow.AddDays(-7),
                "PastMonth" or "LastMonth" => DateTime.UtcNow.AddMonths(-1),
                _ => DateTime.MinValue,
            };
            models = models.Where(m => (string.IsNullOrEmpty(search) || ((string)m["modelName"]).Contains(search, StringComparison.OrdinalIgnoreCase)) &&
                                       (visibility is not "Downloadable" || m["isDownloadable"].GetValue<bool>()) &&
                                       (visibility is not "ForDisplayOnly" || !m["isDownloadable"].GetValue<bool>()) &&
                                       DateTime.Parse((string)(m["publishDate"] ?? m["creationDate"])).ToUniversalTime() >= since);
            Func<JsonNode, IComparable> key = (string)query["sortType"] switch
            {
                "Views" => m => m["viewCount"].GetValue<int>(),
                "Downloads" => m => m["downloadCount"].GetValue<int>(),
                "Name" or "ModelName" => m => (string)m["modelName"],
                "PublishDate" or "PublishedDate" => m => (string)(m["publishDate"] ?? ""),
                "CreationDate" or "DateCreated" => m => (string)m["creationDate"],
                "ModifiedDate" or "LatestModified" => m => (string)m["modifiedDate"],
                "Pieces" => m => m["partCount"]?.GetValue<int>() ?? 0,
                _ => m => m["likedBy"]?.AsArray().Count ?? 0,
            };
            models = (string)query["sortOrder"] is "Ascending" or "Asc" ? models.OrderBy(key) : models.OrderByDescending(key);
            var page = int.TryParse(query["page"], out var p) ? p : 1;
            var (items, total) = BackendServer.Page(models.Select(m => Dto(m, store)), page, int.TryParse(query["pageSize"], out var s) ? s : 20);
            return BackendServer.Json(request, new JsonObject { ["models"] = items, ["pageNumber"] = page, ["totalCount"] = total });
        }

        private static JsonNode Dto(JsonNode model, Store store)
        {
            var creator = store.Read("users")["users"]?[model["creatorId"].ToString()];
            return new JsonObject
            {
                ["category"] = model["category"]?.DeepClone(), ["modelId"] = model["modelId"].DeepClone(), ["modelName"] = model["modelName"].DeepClone(),
                ["creator"] = creator == null ? null : new JsonObject { ["userId"] = creator["userId"].DeepClone(), ["username"] = creator["username"].DeepClone(), ["avatarUrl"] = creator["avatarUrl"].DeepClone() },
                ["viewCount"] = model["viewCount"].DeepClone(), ["downloadCount"] = model["downloadCount"].DeepClone(),
                ["likeCount"] = model["likedBy"]?.AsArray().Count ?? 0, ["commentCount"] = model["commentCount"].DeepClone(),
                ["creationDate"] = model["creationDate"].DeepClone(), ["publishDate"] = model["publishDate"]?.DeepClone(), ["modifiedDate"] = model["modifiedDate"].DeepClone(),
                ["mainImage"] = Image(model, "image"), ["mainThumbnail"] = Image(model, "thumbnail"),
                ["isDownloadable"] = model["isDownloadable"].DeepClone(), ["isPartsListAvailable"] = model["partCount"] != null,
                ["isForcedPrivate"] = false, ["isPublished"] = model["isPublished"].DeepClone(),
            };
        }

        private static JsonObject Image(JsonNode model, string kind)
        {
            var name = $"model{model["modelId"]}-{kind}";
            return new JsonObject { ["name"] = name, ["extension"] = "png", ["mediaType"] = "Image", ["width"] = 1, ["height"] = 1, ["size"] = 70, ["url"] = $"~/images/{name}.png" };
        }
    }
}
