// Stand-in for the BFF's sign-in and session routes. Sign-in is not rebuilt: the sign-in page hands the
// program's loopback redirect (a form posted to it, as the real page does) a code for the stand-in user
// of users.json; tokens and refresh tokens are kept in sessions.json.
using System;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Sessions
    {
        private static readonly TimeSpan s_Lifetime = TimeSpan.FromHours(1);

        public static void Map(WebApplication app, Store store)
        {
            var bff = app.Bff();
            bff.MapPost("/authorization/token/anonymous", (HttpRequest request) => Issue(request, store, 0));
            bff.MapPost("/authorization/token/refresh", async (HttpRequest request) =>
            {
                var refreshToken = (string)(await BackendServer.BodyAsync(request))?["token"];
                var userId = store.Update("sessions", sessions =>
                {
                    var refresh = Object(sessions, "refreshTokens");
                    var id = refresh[refreshToken ?? ""]?.GetValue<int>();
                    refresh.Remove(refreshToken ?? "");
                    return id;
                });
                return userId == null ? Results.Unauthorized() : Issue(request, store, userId.Value);
            });
            bff.MapPost("/authorization/token/login", async (HttpRequest request) =>
            {
                var code = (string)(await BackendServer.BodyAsync(request))?["code"];
                var userId = store.Update("sessions", sessions =>
                {
                    var codes = Object(sessions, "codes");
                    var id = codes[code ?? ""]?.GetValue<int>();
                    codes.Remove(code ?? "");
                    return id;
                });
                return userId == null ? Results.Unauthorized() : Issue(request, store, userId.Value);
            });
            bff.MapGet("/authorization/configuration", (HttpRequest request) =>
            {
                var done = $"{request.BaseUrl()}/signin/done?result=";
                return Results.Json(new
                {
                    loginSuccessRedirect = done + "success",
                    loginFailureRedirect = done + "failure",
                    loginUnderageRedirect = done + "underage",
                    loginCancelRedirect = done + "cancel",
                    loginAccountNotLinkedRedirect = done + "not-linked",
                    supportedRedirectPorts = store.Read("content")["loginRedirectPorts"],
                });
            });
            bff.MapGet("/authorization/authorization-uri", (HttpRequest request, string redirectUri) =>
                Results.Json(new { authorizationUri = $"{request.BaseUrl()}/signin?redirectUri={Uri.EscapeDataString(redirectUri)}&state={Guid.NewGuid():N}" }));

            // The sign-in page: the stand-in user is signed in at once; the page posts the code to the program.
            app.MapGet("/signin", (string redirectUri, string state) =>
            {
                var code = Guid.NewGuid().ToString("N");
                var userId = store.Read("users")["standInUserId"].GetValue<int>();
                store.Update("sessions", sessions => Object(sessions, "codes")[code] = userId);
                var html = $"<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{WebUtility.HtmlEncode(redirectUri)}\">" +
                           $"<input type=\"hidden\" name=\"code\" value=\"{code}\"/><input type=\"hidden\" name=\"state\" value=\"{WebUtility.HtmlEncode(state)}\"/></form></body></html>";
                return Results.Content(html, "text/html");
            });
            app.MapGet("/signin/done", (string result) => Results.Content($"<html><body>Sign-in: {WebUtility.HtmlEncode(result)}. You can close this page.</body></html>", "text/html"));
        }

        /// <summary>The user the request's bearer token belongs to (0: anonymous), or null without a valid token.</summary>
        public static int? UserId(HttpRequest request, Store store)
        {
            var header = request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ") ? header.Substring(7) : "";
            var session = store.Read("sessions")["tokens"]?[token];
            return session == null || DateTime.Parse((string)session["expires"]).ToUniversalTime() < DateTime.UtcNow ? null : session["userId"].GetValue<int>();
        }

        /// <summary>The signed-in user's record, or null for an anonymous or missing session.</summary>
        public static JsonNode User(HttpRequest request, Store store)
        {
            var userId = UserId(request, store);
            return userId is > 0 ? store.Read("users")["users"]?[userId.ToString()] : null;
        }

        public static JsonObject Object(JsonObject parent, string name)
        {
            if (parent[name] is not JsonObject child)
            {
                parent[name] = child = new JsonObject();
            }
            return child;
        }

        private static IResult Issue(HttpRequest request, Store store, int userId)
        {
            var token = Guid.NewGuid().ToString("N");
            var refreshToken = Guid.NewGuid().ToString("N");
            var expires = DateTime.UtcNow + s_Lifetime;
            store.Update("sessions", sessions =>
            {
                var tokens = Object(sessions, "tokens");
                foreach (var old in tokens.Where(t => DateTime.Parse((string)t.Value["expires"]).ToUniversalTime() < DateTime.UtcNow).Select(t => t.Key).ToList())
                {
                    tokens.Remove(old);
                }
                tokens[token] = new JsonObject { ["userId"] = userId, ["expires"] = expires.ToString("o") };
                return Object(sessions, "refreshTokens")[refreshToken] = userId;
            });
            var user = userId > 0 ? store.Read("users")["users"]?[userId.ToString()] : null;
            return BackendServer.Json(request, new JsonObject
            {
                ["token"] = token,
                ["refreshToken"] = refreshToken,
                ["expirationTime"] = expires.ToString("o"),
                ["isUnderage"] = false,
                ["hasPriviNexProfile"] = user != null,
                ["user"] = user == null ? null : new JsonObject { ["userId"] = user["userId"].DeepClone(), ["username"] = user["username"].DeepClone(), ["avatarUrl"] = user["avatarUrl"].DeepClone() },
            });
        }
    }
}
