// Stand-in for the program's web back ends on this machine: the BFF (sign-in tokens, status, content,
// gallery, sets, parts and prices, analytics), the download server (Studio2.0), the contest list,
// the partner API's key check (it refuses every key) and the building-together relay. The program's
// start points each client at "<url>/<owning type>", so every BFF route is served under any first
// path segment. Answers come from the data folder (Store); what is uploaded or liked is kept there.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace Backend
{
    public static class BackendServer
    {
        /// <summary>Builds and starts the server on that address over that data folder.</summary>
        public static async Task<WebApplication> StartAsync(string url, string dataFolder)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var store = new Store(dataFolder);
            app.Use(async (context, next) =>
            {
                await next();
                Console.WriteLine($"[backend] {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
            });
            Sessions.Map(app, store);
            Content.Map(app, store);
            Gallery.Map(app, store);
            Catalog.Map(app, store);
            Downloads.Map(app, store);
            Relay.Map(app);
            SharingSite.Map(app, store);
            await app.StartAsync();
            return app;
        }

        /// <summary>The BFF's routes: "/{owner}/api/v1/..." for whichever owning type's prefix the client has.</summary>
        public static RouteGroupBuilder Bff(this WebApplication app)
        {
            return app.MapGroup("/{owner}/api/v1");
        }

        /// <summary>The server's own address as the client reached it.</summary>
        public static string BaseUrl(this HttpRequest request)
        {
            return $"{request.Scheme}://{request.Host}";
        }

        /// <summary>A stored document for the client: "~/" in its texts becomes this server's address.</summary>
        public static IResult Json(HttpRequest request, JsonNode node)
        {
            var text = node?.ToJsonString() ?? "null";
            return Results.Text(text.Replace("\"~/", $"\"{request.BaseUrl()}/"), "application/json");
        }

        public static async Task<JsonNode> BodyAsync(HttpRequest request)
        {
            return await JsonNode.ParseAsync(request.Body);
        }

        /// <summary>One page of a list, and its total count; pages count from 1.</summary>
        public static (JsonArray Page, int Total) Page(IEnumerable<JsonNode> items, int page, int pageSize)
        {
            var all = items.ToList();
            pageSize = pageSize > 0 ? pageSize : 20;
            return (new JsonArray(all.Skip(Math.Max(page - 1, 0) * pageSize).Take(pageSize).Select(i => i.DeepClone()).ToArray()), all.Count);
        }

        /// <summary>A folder of the data folder, zipped with its own name as the entries' top folder.</summary>
        public static byte[] ZipFolder(string folder)
        {
            using var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
            {
                var parent = Path.GetDirectoryName(folder);
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    zip.CreateEntryFromFile(file, Path.GetRelativePath(parent, file).Replace('\\', '/'));
                }
            }
            return memory.ToArray();
        }
    }
}
