// Stand-in for the download server the program's test-server setting points at (<url>/Studio2.0: the
// patch version file and NPS_Config.txt; beside it ReplaceInfo/, NewPartsRepository/ with its update
// archives, and Contests/), the contest list (<url>/ContestInfoServerURL, the start's setting) and the
// partner API, whose key check refuses every key.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Downloads
    {
        private static readonly string[] s_Folders = { "Studio2.0", "ReplaceInfo", "NewPartsRepository", "Contests" };

        public static void Map(WebApplication app, Store store)
        {
            foreach (var folder in s_Folders)
            {
                app.MapGet($"/{folder}/{{**path}}", (HttpRequest request, string path) => Serve(request, store, $"{folder}/{path}"));
            }
            app.MapGet("/ContestInfoServerURL", (HttpRequest request) => Serve(request, store, "Contests/ContestInfo.json"));
            // The partner API: a licence check stays in force, so no key passes.
            app.Map("/partner/{**path}", () => Results.StatusCode(StatusCodes.Status401Unauthorized));
        }

        /// <summary>A file of the data folder (text names this server's own pages as "~/"), or an archive "X.zip" made of its folder X.</summary>
        private static IResult Serve(HttpRequest request, Store store, string path)
        {
            if (store.File(path) is string file)
            {
                return Path.GetExtension(path) is ".txt" or ".json" or ".lxfml"
                    ? Results.Text(File.ReadAllText(file).Replace("~/", $"{request.BaseUrl()}/"), "text/plain")
                    : Results.File(file, "application/octet-stream");
            }
            var folder = Path.GetFullPath(Path.Combine(store.Root, path.EndsWith(".zip") ? path[..^4] : "-"));
            return path.EndsWith(".zip") && folder.StartsWith(store.Root + Path.DirectorySeparatorChar) && Directory.Exists(folder)
                ? Results.Bytes(BackendServer.ZipFolder(folder), "application/zip")
                : Results.NotFound();
        }
    }
}
