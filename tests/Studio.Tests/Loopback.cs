using System.Net;
using System.Net.Sockets;

namespace Studio.Tests
{
    /// <summary>The tests' back ends listen on this machine only.</summary>
    internal static class Loopback
    {
        /// <summary>A listener started on a free port of 127.0.0.1; its base URL has no trailing slash.</summary>
        internal static HttpListener Listen(out string baseUrl)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            baseUrl = $"http://127.0.0.1:{port}";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            return listener;
        }
    }
}
