// Stand-in for the BFF's status, content and analytics routes: answers from content.json; the
// analytics events the program sends are recorded in events.json.
using System;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Content
    {
        // A 1x1 PNG: the stand-in picture of every image the content names (art is a blank placeholder).
        private static readonly byte[] s_Placeholder = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        public static void Map(WebApplication app, Store store)
        {
            var bff = app.Bff();
            bff.MapGet("/status", (HttpRequest request) => Section(request, store, "status"));
            bff.MapGet("/content/notifications/critical", (HttpRequest request) =>
                BackendServer.Json(request, new JsonObject { ["notifications"] = store.Read("content")["criticalNotifications"].DeepClone() }));
            bff.MapGet("/content/featured-items", (HttpRequest request) =>
                BackendServer.Json(request, new JsonObject { ["featuredItems"] = store.Read("content")["featuredItems"].DeepClone() }));
            bff.MapGet("/content/notifications/feedback", (HttpRequest request) =>
                BackendServer.Json(request, new JsonObject { ["feedbackNotifications"] = store.Read("content")["feedbackNotifications"].DeepClone() }));
            bff.MapGet("/content/external-links", (HttpRequest request) =>
            {
                var links = new JsonArray();
                foreach (var link in store.Read("content")["externalLinks"].AsObject())
                {
                    links.Add(new JsonObject { ["text"] = link.Key, ["href"] = link.Value.DeepClone() });
                }
                return BackendServer.Json(request, new JsonObject { ["links"] = links });
            });
            bff.MapGet("/content/analytics/configuration", (HttpRequest request) =>
            {
                var configuration = store.Read("content")["analytics"].AsObject();
                configuration["legoCompliantTrackingConfiguration"]["clientIpAddress"] = request.HttpContext.Connection.RemoteIpAddress?.ToString();
                return BackendServer.Json(request, configuration);
            });
            bff.MapGet("/client-info/ip-address", (HttpRequest request) =>
                Results.Json(new { clientIpAddress = request.HttpContext.Connection.RemoteIpAddress?.ToString() }));
            bff.MapGet("/third-party-services/services-status", (HttpRequest request) => Section(request, store, "servicesStatus"));
            bff.MapGet("/appdata/static/{key}", (HttpRequest request, string key) =>
                store.Read("content")["staticAppData"]?[key] is JsonNode value
                    ? BackendServer.Json(request, new JsonObject { ["key"] = key, ["value"] = value.DeepClone() })
                    : Results.NotFound());
            bff.MapPost("/events/{name}", async (HttpRequest request, string name) => Record(store, name, await BackendServer.BodyAsync(request)));
            app.MapGet("/images/{**path}", (string path) => Results.Bytes(s_Placeholder, "image/png"));
            // The web pages the links name: a page with its name, as the browser would show it.
            app.MapGet("/pages/{name}", (string name) => Results.Content($"<html><body><h1>{System.Net.WebUtility.HtmlEncode(name)}</h1></body></html>", "text/html"));
            // The older analytics client sends each event as the query of a GET to its settings' address.
            app.MapGet("/AnalyticsAPISettings", (HttpRequest request) =>
            {
                var query = new JsonObject();
                foreach (var pair in request.Query)
                {
                    query[pair.Key] = pair.Value.ToString();
                }
                return Record(store, $"legacy/{request.Query["type"]}", query);
            });
            app.MapPost("/collector/{**path}", async (HttpRequest request, string path) => Record(store, "collector/" + path, await BackendServer.BodyAsync(request)));
        }

        /// <summary>Appends an analytics event to events.json.</summary>
        public static IResult Record(Store store, string name, JsonNode body)
        {
            store.Update("events", events =>
            {
                if (events["events"] is not JsonArray list)
                {
                    events["events"] = list = new JsonArray();
                }
                list.Add(new JsonObject { ["event"] = name, ["time"] = DateTime.UtcNow.ToString("o"), ["body"] = body?.DeepClone() });
                return list.Count;
            });
            return Results.Ok();
        }

        private static IResult Section(HttpRequest request, Store store, string name)
        {
            return BackendServer.Json(request, store.Read("content")[name].DeepClone());
        }
    }
}
