// Stand-in for the relay that building-together sessions use across networks (the external link
// BuildTogetherRelayServer points at <url>/relay): sessions by host name and password, and the actions
// hosts and clients post to each other, kept in memory while the server runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Relay
    {
        private record Session(Guid Id, string HostName, string IpAddress, int PortNo, string Password);

        private record Action(Guid HostId, byte[] Payload, DateTime UpdatedAt);

        private static readonly ConcurrentDictionary<string, Session> s_Sessions = new ConcurrentDictionary<string, Session>();
        private static readonly List<(bool FromHost, Action Action)> s_Actions = new List<(bool, Action)>();

        public static void Map(WebApplication app)
        {
            var relay = app.MapGroup("/relay");
            relay.MapGet("/CreateSession", (string hostName, string ipAddress, int portNo, string pwd) =>
                Info(s_Sessions[hostName] = new Session(Guid.NewGuid(), hostName, ipAddress, portNo, pwd)));
            relay.MapGet("/GetSessionInfo", (string hostName, string pwd) =>
                s_Sessions.TryGetValue(hostName ?? "", out var session) && session.Password == pwd ? Info(session) : Results.NotFound());
            relay.MapGet("/TerminateSession", (string hostName) =>
                s_Sessions.TryRemove(hostName ?? "", out var session) ? Info(session) : Results.NotFound());
            relay.MapPost("/PutHostAction", (HttpRequest request, Guid hostId) => Put(request, hostId, true)).DisableAntiforgery();
            relay.MapPost("/PutClientAction", (HttpRequest request, Guid hostId) => Put(request, hostId, false)).DisableAntiforgery();
            relay.MapGet("/ListHostActions", (Guid hostId, DateTime? from) => List(hostId, from, true));
            relay.MapGet("/ListClientActions", (Guid hostId, DateTime? from) => List(hostId, from, false));
        }

        private static IResult Info(Session session)
        {
            return Results.Json(new { id = session.Id, hostName = session.HostName, ipAddress = session.IpAddress, portNo = session.PortNo, serverDateTime = DateTime.UtcNow });
        }

        private static async System.Threading.Tasks.Task<IResult> Put(HttpRequest request, Guid hostId, bool fromHost)
        {
            var form = await request.ReadFormAsync();
            if (form.Files["payload"] is not IFormFile file || s_Sessions.Values.All(s => s.Id != hostId))
            {
                return Results.BadRequest();
            }
            using var memory = new MemoryStream();
            await file.CopyToAsync(memory);
            var action = new Action(hostId, memory.ToArray(), DateTime.UtcNow);
            lock (s_Actions)
            {
                s_Actions.Add((fromHost, action));
            }
            return Results.Json(new { hostId, updatedAt = action.UpdatedAt });
        }

        private static IResult List(Guid hostId, DateTime? from, bool fromHost)
        {
            lock (s_Actions)
            {
                var since = from?.ToUniversalTime() ?? DateTime.MinValue;
                return Results.Json(s_Actions.Where(a => a.FromHost == fromHost && a.Action.HostId == hostId && a.Action.UpdatedAt > since)
                    .Select(a => new { hostId = a.Action.HostId, payload = a.Action.Payload, updatedAt = a.Action.UpdatedAt }).ToList());
            }
        }
    }
}
