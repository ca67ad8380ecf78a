// Stand-in for the download server the program's test-server setting points at (<url>/Studio2.0: the
// patch version file, ReplaceInfo, NewPartsRepository with its update archives, NPS_Config.txt), the
// contest list (<url>/ContestInfoServerURL) and the partner API, whose key check refuses every key.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Downloads
    {
        public static void Map(WebApplication app, Store store)
        {
            // A file of Studio2.0/, or an archive ("X.zip") made of its folder X.
            app.MapGet("/Studio2.0/{**path}", (HttpRequest request, string path) =>
            {
                if (store.File($"Studio2.0/{path}") is string file)
                {
                    // Text files name this server's own pages as "~/".
                    return path.EndsWith(".txt") || path.EndsWith(".json") || path.EndsWith(".lxfml")
                        ? Results.Text(File.ReadAllText(file).Replace("~/", $"{request.BaseUrl()}/"), "text/plain")
                        : Results.File(file, "application/octet-stream");
                }
                var folder = Path.GetFullPath(Path.Combine(store.Root, "Studio2.0", path.EndsWith(".zip") ? path[..^4] : ""));
                return path.EndsWith(".zip") && folder.StartsWith(Path.Combine(store.Root, "Studio2.0") + Path.DirectorySeparatorChar) && Directory.Exists(folder)
                    ? Results.Bytes(BackendServer.ZipFolder(folder), "application/zip")
                    : Results.NotFound();
            });
            app.MapGet("/ContestInfoServerURL", (HttpRequest request) =>
                Results.Text(File.ReadAllText(store.File("Studio2.0/Contests/ContestInfo.json")).Replace("~/", $"{request.BaseUrl()}/"), "application/json"));
            // The partner API: a licence check stays in force, so no key passes.
            app.Map("/partner/{**path}", () => Results.StatusCode(StatusCodes.Status401Unauthorized));
        }
    }
}
