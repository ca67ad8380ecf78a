// Stand-in for the third-party 3D-model sharing site the program uploads to (its API address is the
// setting STUDIO_SKETCHFAB_API_URL, which the start points at <url>/sketchfab): the password sign-in
// (a plain stand-in: any user name with a password gets a token) and the model upload, whose file
// and fields are kept in the data folder (sharing/, and the list in sharing.json).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class SharingSite
    {
        public static void Map(WebApplication app, Store store)
        {
            var site = app.MapGroup("/sketchfab");
            site.MapPost("/oauth2/token/", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                return form["grant_type"] == "password" && !string.IsNullOrEmpty(form["username"]) && !string.IsNullOrEmpty(form["password"])
                    ? Results.Json(new { access_token = "sharing-" + Guid.NewGuid().ToString("N"), token_type = "Bearer" })
                    : Results.BadRequest(new { error = "invalid_grant" });
            }).DisableAntiforgery();
            site.MapPost("/v3/models", async (HttpRequest request) =>
            {
                var authorization = request.Headers.Authorization.ToString();
                if (!authorization.StartsWith("Bearer sharing-"))
                {
                    return Results.Unauthorized();
                }
                var form = await request.ReadFormAsync();
                if (form.Files["modelFile"] is not IFormFile file)
                {
                    return Results.BadRequest();
                }
                var uid = Guid.NewGuid().ToString("N");
                using (var stream = file.OpenReadStream())
                {
                    store.SaveFile($"sharing/{uid}/{Path.GetFileName(file.FileName)}", stream);
                }
                store.Update("sharing", document =>
                {
                    var models = document["models"] as JsonArray ?? (JsonArray)(document["models"] = new JsonArray());
                    models.Add(new JsonObject
                    {
                        ["uid"] = uid,
                        ["name"] = form["name"].ToString(),
                        ["description"] = form["description"].ToString(),
                        ["tags"] = new JsonArray(form["tags"].Select(tag => (JsonNode)tag).ToArray()),
                        ["isPublished"] = form["isPublished"].ToString() == "true",
                        ["file"] = file.FileName,
                    });
                    return 0;
                });
                return Results.Created($"/sketchfab/v3/models/{uid}", new { uid });
            }).DisableAntiforgery();
        }
    }
}
