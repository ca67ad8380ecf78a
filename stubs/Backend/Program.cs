// Stand-in for the program's web back ends: starts the server (BackendServer) on STUDIO_BACKEND_URL's
// address (default http://127.0.0.1:5080) over the data folder STUDIO_BACKEND_DATA (default: a
// StudioBackend folder in the temporary folder), until it is stopped.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace Backend
{
    public static class Program
    {
        public static async Task Main()
        {
            var url = (Environment.GetEnvironmentVariable("STUDIO_BACKEND_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');
            var data = Environment.GetEnvironmentVariable("STUDIO_BACKEND_DATA") ?? Path.Combine(Path.GetTempPath(), "StudioBackend");
            var app = await BackendServer.StartAsync(url, data);
            Console.WriteLine($"[backend] listening on {url}, data folder {Path.GetFullPath(data)}");
            await app.WaitForShutdownAsync();
        }
    }
}
