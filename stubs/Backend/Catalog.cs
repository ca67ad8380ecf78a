// Stand-in for the BFF's catalog routes: sets, set inventories and instructions, part meta data,
// colour-code mappings, similar parts, the price guide (catalog.json), the signed-in user's parts and
// sets (users.json), and wanted-list uploads (kept under wanted/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Catalog
    {
        public static void Map(WebApplication app, Store store)
        {
            var bff = app.Bff();
            bff.MapGet("/sets", (HttpRequest request) => Sets(request, store, Catalogue(store, "sets")));
            bff.MapGet("/sets/popular", (HttpRequest request) =>
                Sets(request, store, Catalogue(store, "sets").OrderByDescending(s => s["popularity"]?.GetValue<int>() ?? 0), keepOrder: true));
            bff.MapGet("/sets/collection", (HttpRequest request) => UserSets(request, store, "sets"));
            bff.MapGet("/sets/wanted", (HttpRequest request) => UserSets(request, store, "wantedSets"));
            bff.MapGet("/sets/categories", (HttpRequest request) =>
                Results.Json(new JsonObject { ["categories"] = new JsonArray(Catalogue(store, "sets").Select(s => (string)s["categoryName"]).Distinct().Select(c => (JsonNode)c).ToArray()) }));
            bff.MapGet("/sets/{setNumber}/instructions", (HttpRequest request, string setNumber) =>
                FindSet(store, setNumber) is JsonNode set ? BackendServer.Json(request, new JsonObject { ["files"] = set["instructions"]?.DeepClone() ?? new JsonArray() }) : Results.NotFound());
            bff.MapGet("/info/{itemType}/{itemNumber}/inventory", (HttpRequest request, string itemType, string itemNumber) =>
            {
                var set = itemType is "Set" or "SET" ? FindSet(store, itemNumber) : null;
                if (set == null)
                {
                    return Results.NotFound();
                }
                var entries = set["inventory"].AsArray().Select(i => (JsonNode)new JsonObject
                {
                    ["item"] = new JsonObject
                    {
                        ["itemType"] = i["itemType"]?.DeepClone() ?? "Part", ["itemNumber"] = i["itemNumber"].DeepClone(), ["name"] = Part(store, (string)i["itemNumber"])?["name"]?.DeepClone(),
                        ["quantity"] = i["quantity"].DeepClone(), ["extraQuantity"] = 0, ["colorId"] = i["colorId"].DeepClone(),
                    },
                    ["stickerVariants"] = new JsonArray(),
                });
                var inventory = new JsonObject { ["itemNumber"] = itemNumber, ["name"] = set["setName"].DeepClone(), ["itemType"] = "Set", ["entries"] = new JsonArray(entries.ToArray()) };
                return Results.Json(new JsonObject { ["items"] = new JsonArray(inventory) });
            });
            bff.MapPost("/info/batch/meta", async (HttpRequest request) => Batch(await ItemsAsync(request, "items"), store, (query, part) => new JsonObject
            {
                ["itemNumber"] = query["itemNumber"].DeepClone(), ["weight"] = part["weight"].DeepClone(), ["boxWidth"] = part["boxWidth"].DeepClone(),
                ["boxHeight"] = part["boxHeight"].DeepClone(), ["boxLength"] = part["boxLength"].DeepClone(),
                ["colors"] = new JsonArray(part["prices"]?.AsObject().Select(c => (JsonNode)new JsonObject { ["colorId"] = int.Parse(c.Key) }).ToArray() ?? Array.Empty<JsonNode>()),
            }, withSets: true));
            bff.MapPost("/info/batch/similar", async (HttpRequest request) => Batch(await ItemsAsync(request, "items"), store, (query, part) => new JsonObject
            {
                ["itemNumber"] = part["itemNumber"].DeepClone(), ["itemType"] = "Part",
                ["similarPartsWithSimilarMolds"] = new JsonArray((part["similar"]?.AsArray() ?? new JsonArray())
                    .Select(s => (JsonNode)new JsonObject { ["itemNumber"] = s.DeepClone(), ["name"] = Part(store, (string)s)?["name"]?.DeepClone() }).ToArray()),
                ["similarPartsWithDifferentMolds"] = new JsonArray(), ["similarAssembliesWithDifferentColors"] = new JsonArray(), ["sameItemsWithSimilarPatterns"] = new JsonArray(),
            }));
            bff.MapPost("/info/batch/pcc-mapping", async (HttpRequest request) =>
            {
                var codes = (await ItemsAsync(request, "partColorCodes")).Select(c => (string)c).ToHashSet();
                var items = Catalogue(store, "parts").SelectMany(p => p["prices"].AsObject().Where(c => c.Value?["partColorCode"] != null && codes.Contains((string)c.Value["partColorCode"]))
                    .Select(c => (JsonNode)new JsonObject { ["partColorCode"] = c.Value["partColorCode"].DeepClone(), ["itemNumber"] = p["itemNumber"].DeepClone(), ["colorId"] = int.Parse(c.Key) }));
                return Results.Json(new JsonObject { ["items"] = new JsonArray(items.ToArray()) });
            });
            bff.MapPost("/price-guide/batch", async (HttpRequest request) => Batch(await ItemsAsync(request, "items"), store, (query, part) =>
                part["prices"][query["colorId"].ToString()] is JsonNode price
                    ? new JsonObject
                    {
                        ["itemNumber"] = part["itemNumber"].DeepClone(), ["colorId"] = query["colorId"].DeepClone(),
                        ["averagePriceNewSold"] = price["newSold"].DeepClone(), ["averagePriceNewAvailable"] = price["newAvailable"].DeepClone(),
                        ["averagePriceUsedSold"] = price["usedSold"].DeepClone(), ["averagePriceUsedAvailable"] = price["usedAvailable"].DeepClone(),
                    }
                    : null));
            bff.MapGet("/my-inventory/my-parts", (HttpRequest request) =>
                Sessions.User(request, store) is JsonNode user ? Results.Json(new JsonObject { ["items"] = user["parts"]?.DeepClone() ?? new JsonArray() }) : Results.Unauthorized());
            bff.MapPost("/wanted/upload", async (HttpRequest request) =>
            {
                var body = await BackendServer.BodyAsync(request);
                if (Sessions.User(request, store) is not JsonNode user)
                {
                    return Results.Unauthorized();
                }
                var id = Guid.NewGuid().ToString("N");
                body["userId"] = user["userId"].DeepClone();
                store.SaveFile($"wanted/{id}.json", new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(body.ToJsonString())));
                return BackendServer.Json(request, new JsonObject { ["completeUploadUrl"] = $"~/wanted/{id}" });
            });
            app.MapGet("/instructions/{setNumber}.pdf", (string setNumber) => FindSet(store, setNumber) is JsonNode set
                ? Results.Bytes(Pdf($"{set["setNumber"]} {set["setName"]}: " + string.Join(", ", set["inventory"].AsArray().Select(i => $"{i["quantity"]} x {i["itemNumber"]}"))), "application/pdf")
                : Results.NotFound());
            app.MapGet("/wanted/{id}", (string id) => store.File($"wanted/{id}.json") is string path
                ? Results.Content($"<html><body><pre>{System.Net.WebUtility.HtmlEncode(System.IO.File.ReadAllText(path))}</pre></body></html>", "text/html")
                : Results.NotFound());
        }

        private static IEnumerable<JsonNode> Catalogue(Store store, string name)
        {
            return store.Read("catalog")[name].AsArray();
        }

        /// <summary>A set by its number, with or without its variant ("1001-1" or "1001", as the instructions route names it).</summary>
        private static JsonNode FindSet(Store store, string setNumber)
        {
            return Catalogue(store, "sets").FirstOrDefault(s => (string)s["setNumber"] == setNumber || ((string)s["setNumber"]).Split('-')[0] == setNumber);
        }

        private static JsonNode Part(Store store, string itemNumber)
        {
            return Catalogue(store, "parts").FirstOrDefault(p => (string)p["itemNumber"] == itemNumber);
        }

        private static async System.Threading.Tasks.Task<JsonArray> ItemsAsync(HttpRequest request, string name)
        {
            return (await BackendServer.BodyAsync(request))?[name] as JsonArray ?? new JsonArray();
        }

        /// <summary>One answer item per asked item the catalog knows (unknown items are left out; sets too where asked).</summary>
        private static IResult Batch(JsonArray query, Store store, Func<JsonNode, JsonNode, JsonNode> answer, bool withSets = false)
        {
            var items = query.Select(q => (Part(store, (string)q["itemNumber"]) ?? (withSets ? FindSet(store, (string)q["itemNumber"]) : null)) is JsonNode part ? answer(q, part) : null).Where(a => a != null);
            return Results.Json(new JsonObject { ["items"] = new JsonArray(items.ToArray()) });
        }

        private static IResult UserSets(HttpRequest request, Store store, string list)
        {
            if (Sessions.User(request, store) is not JsonNode user)
            {
                return Results.Unauthorized();
            }
            var numbers = user[list]?.AsArray().Select(n => (string)n).ToHashSet() ?? new HashSet<string>();
            return Sets(request, store, Catalogue(store, "sets").Where(s => numbers.Contains((string)s["setNumber"])));
        }

        /// <summary>A page of sets: filtered by category, text and (for a signed-in user) owned share of the parts, sorted.</summary>
        private static IResult Sets(HttpRequest request, Store store, IEnumerable<JsonNode> sets, bool keepOrder = false)
        {
            var query = request.Query;
            var category = (string)query["category"];
            var text = (string)query["textFilter"];
            var owned = (Sessions.User(request, store)?["parts"]?.AsArray() ?? new JsonArray())
                .GroupBy(p => $"{p["itemNumber"]}/{p["color"]}").ToDictionary(g => g.Key, g => g.Sum(p => p["quantity"].GetValue<int>()));
            var minRatio = float.TryParse(query["minCompletenessRatio"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : 0;
            sets = sets.Where(s => (string.IsNullOrEmpty(category) || (string)s["categoryName"] == category) &&
                                   (string.IsNullOrEmpty(text) || ((string)s["setName"]).Contains(text, StringComparison.OrdinalIgnoreCase) || ((string)s["setNumber"]).StartsWith(text)) &&
                                   Completeness(s, owned) >= minRatio);
            if (!keepOrder || query.ContainsKey("sortType"))
            {
                Func<JsonNode, IComparable> key = (string)query["sortType"] switch
                {
                    "ReleaseYear" or "Date" => s => s["releaseYear"].GetValue<int>(),
                    "PartCount" or "Pieces" => s => s["inventory"].AsArray().Sum(i => i["quantity"].GetValue<int>()),
                    _ => s => (string)s["setName"],
                };
                sets = (string)query["sortOrder"] is "Descending" or "Desc" ? sets.OrderByDescending(key) : sets.OrderBy(key);
            }
            var page = int.TryParse(query["pageNumber"], out var p) ? p : 1;
            var (items, total) = BackendServer.Page(sets.Select(s => (JsonNode)new JsonObject
            {
                ["setNumber"] = s["setNumber"].DeepClone(), ["setName"] = s["setName"].DeepClone(), ["categoryName"] = s["categoryName"].DeepClone(),
                ["releaseYear"] = s["releaseYear"].DeepClone(), ["partCount"] = s["inventory"].AsArray().Sum(i => i["quantity"].GetValue<int>()),
                ["lotCount"] = s["inventory"].AsArray().Count,
            }), page, int.TryParse(query["pageSize"], out var size) ? size : 20);
            return Results.Json(new JsonObject { ["pageNumber"] = page, ["totalCount"] = total, ["sets"] = items });
        }

        /// <summary>A one-page PDF that shows one line of text: the set's building instructions in their plainest form.</summary>
        private static byte[] Pdf(string line)
        {
            var text = $"BT /F1 10 Tf 20 50 Td ({line.Replace("\\", "").Replace("(", "").Replace(")", "")}) Tj ET";
            var objects = new[]
            {
                "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 600 100]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>",
                $"<</Length {text.Length}>>stream\n{text}\nendstream", "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>",
            };
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(offset => pdf.Append($"{offset:D10} 00000 n \n"));
            pdf.Append($"trailer<</Size {objects.Length + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF\n");
            return System.Text.Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static float Completeness(JsonNode set, Dictionary<string, int> owned)
        {
            var needed = set["inventory"].AsArray().Sum(i => i["quantity"].GetValue<int>());
            var have = set["inventory"].AsArray().Sum(i => Math.Min(i["quantity"].GetValue<int>(), owned.GetValueOrDefault($"{i["itemNumber"]}/{i["colorId"]}")));
            return needed == 0 ? 1 : (float)have / needed;
        }
    }
}
